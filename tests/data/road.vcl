# A road for the road job: alignment MAIN runs east from 2000,3000 for 100 m (distances 1000 to 1100),
# then turns left on a 100 m arc about 2100,3100 to 2200,3100 (a quarter circle, to 1257.079633).
# The profile rises 1 in 100 from 50 at distance 1000. Station equation: back 1080 = ahead 1100,
# so past distance 1080 the station is the distance plus 20 (zone 2).
# The template: shoulders 5 m out and 0.1 m down, side slopes to 8 m out and 1.1 m down (level 1);
# the segment L-R belongs to level 2 only, which the corridor does not show.
project serial=1
alignment serial=50 name=MAIN start=1000 nodes=2000,3000,0;2100,3000,0;2200,3100,0@2100,3100,0@Right profile=1000,50,0;1300,53,0
equation alignment=50 back=1080 ahead=1100
corridor serial=60 name=MAIN alignment=50 surface=61 level=1
template corridor=60 distance=1000 nodes=LS,-8,-1.1;L,-5,-0.1;C,0,0;R,5,-0.1;RS,8,-1.1 segments=0,1,1;1,2,1;2,3,1;3,4,1;1,3,2

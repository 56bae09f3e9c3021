# A pyramid surface, a line, a point and a road alignment with a corridor.
project serial=1
surface serial=5 name=PYRAMID vertices=0,0,0;10,0,0;10,10,0;0,10,0;5,5,5
line serial=6 name=KERB start=0 nodes=0,20,0;30,20,0;30,60,0
point serial=7 id=MARK x=12 y=3 z=1.5 layer=0 visible=1 color=#000000
alignment serial=50 name=ROAD start=1000 nodes=2000,3000,0;2100,3000,0;2200,3100,0@2100,3100,0@Right profile=1000,50,0;1300,53,0
equation alignment=50 back=1080 ahead=1100
corridor serial=60 name=ROAD alignment=50 surface=61 level=1
template corridor=60 distance=1000 nodes=L,-5,-0.1;C,0,0;R,5,-0.1 segments=0,1,1;1,2,1
template corridor=60 distance=1300 nodes=L,-6,-0.2;C,0,0;R,6,-0.2 segments=0,1,1;1,2,1

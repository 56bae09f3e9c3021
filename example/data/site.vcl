# A site: control points, a fence line, a storm network and a road corridor.
project serial=1
layer serial=10 name=CONTROL visible=1 color=#FF0000 weight=1
layer serial=11 name=HIDDEN visible=0 color=#00FF00 weight=1
point serial=2 id=CP1 x=1000 y=2000 z=100 layer=10 visible=1 color=#000000
point serial=3 id=CP2 x=1000 y=2100 z=101 layer=10 visible=1 color=#000000
point serial=4 id=OLD x=990 y=1990 z=99 layer=11 visible=1 color=#000000
line serial=20 name=FENCE start=0 nodes=1100,2000,100;1150,2000,100;1200,2050,100@1150,2050,100@Right
line serial=21 start=0 nodes=1100,1900,100;1200,1900,100
material serial=201 kind=circular diameter=0.6 thickness=0.05 material=CONCRETE
material serial=202 kind=circular diameter=0.45 thickness=0.04 material=PVC
material serial=203 kind=manhole diameter=1.2 thickness=0.1 centerdistance=0 eccentric=0
material serial=204 kind=headwall
material serial=205 kind=junctionbox length=1.0 width=0.8 thickness=0.1 centerangle=0 centerdistance=0
criteria serial=300 name=PIPECHECKS type=Custom
criterion serial=301 criteria=300 order=1 question=Invert tolerance=0.02 pipe=Invert
criterion serial=302 criteria=300 order=2 question=Crown tolerance=0.03 pipe=Crown
criterion serial=303 criteria=300 order=3 question=Slope tolerance=0.001 pipe=SlopePercent
criteria serial=310 name=NODECHECKS type=Custom
criterion serial=311 criteria=310 order=1 question=Rim tolerance=0.05 node=NodeRimElevation
network serial=100 name=STORM type=Gravity
node serial=101 network=100 name=MH1 type=Manhole x=1000 y=2000 z=101 floor=98.0 rim=101.0 material=203 criteria=310 layer=10
node serial=102 network=100 name=HW1 type=Headwall x=1040 y=2000 z=99 floor=97.5 rim=99.0 material=204
node serial=103 network=100 name=JB1 type=JunctionBox x=1040 y=2030 z=98.5 floor=97.2 rim=98.5 material=205
node serial=104 network=100 name=FT1 type=Fitting x=1060 y=2030 z=98.4 floor=97.1 rim=98.4
run serial=110 network=100 name=RUN1 start=100
pipe serial=111 run=110 name=P1 from=101 to=102 startinvert=98.0 endinvert=97.6 shape=Circular material=201 criteria=300
pipe serial=112 run=110 name=P2 from=102 to=103 startinvert=97.6 endinvert=97.3 shape=Circular material=202 criteria=300
inspection serial=401 group=400 on=111 name=INV1 at=1020,2000,97.8 location=Invert linked=402:INV1D:1020,2000,97.8:12
inspection serial=403 group=410 on=101 name=RIM1 at=1000,2000,101.0 location=ManholeSite
alignment serial=50 name=ROAD start=1000 nodes=2000,3000,0;2100,3000,0;2200,3100,0@2100,3100,0@Right profile=1000,50,0;1300,53,0
equation alignment=50 back=1080 ahead=1100
corridor serial=60 name=ROAD alignment=50 surface=61 level=1
template corridor=60 distance=0 nodes=L,-5,-0.1;C,0,0;R,5,-0.1 segments=0,1,1;1,2,1
template corridor=60 distance=300 nodes=L,-5,-0.1;C,0,0;R,5,-0.1 segments=0,1,1;1,2,1

# Utility job: a storm network (manhole MH1 -> junction box JB1 -> headwall HW1, one run stationed from 100)
# with a concrete pipe and a precast box culvert, a water network with one valve, inspection criteria and
# three inspections, one group for each pipe or node inspected. Slope criteria keep their tolerance as a
# zenith angle: pi/2 - 0.005 and pi/2 - 0.01.
project serial=1
material serial=201 kind=circular diameter=0.6 thickness=0.05 material=CONCRETE bell=1 unitlength=2.5
material serial=202 kind=rectangular width=1.2 height=0.8 thickness=0.1 material=PRECAST unitlength=1.25
material serial=203 kind=manhole diameter=1.2 thickness=0.1 centerdistance=0.3 eccentric=0
material serial=204 kind=headwall
material serial=205 kind=junctionbox length=1.0 width=0.8 thickness=0.15 centerangle=0.5 centerdistance=0.2
criteria serial=300 name=PIPECHECKS type=Custom
criterion serial=301 criteria=300 order=1 question=Invert tolerance=0.02 pipe=Invert
criterion serial=302 criteria=300 order=3 question=Crown tolerance=0.03 pipe=Crown
criterion serial=303 criteria=300 order=2 question=Flowline tolerance=0.02 pipe=Flowline
criterion serial=304 criteria=300 order=4 question=Slope tolerance=1.5657963267948966 pipe=Slope
criterion serial=305 criteria=300 order=5 question=MinimumSlope tolerance=1.5607963267948966 pipe=MinimumSlope
criterion serial=306 criteria=300 order=6 question=Diameter tolerance=0.01 pipe=Diameter
criterion serial=307 criteria=300 order=7 question=Width tolerance=0.01 pipe=Width
criterion serial=308 criteria=300 order=8 question=Material tolerance=0 pipe=Material
criterion serial=309 criteria=300 order=9 question=Position tolerance=0.1 pipe=XyCoordinates
criterion serial=310 criteria=300 order=10 question=Depth tolerance=0 pipe=Depth
criteria serial=320 name=NODECHECKS type=Custom
criterion serial=321 criteria=320 order=1 question=Rim tolerance=0.05 node=NodeRimElevation
criterion serial=322 criteria=320 order=2 question=Floor tolerance=0.02 node=NodeFloorElevation
criterion serial=323 criteria=320 order=3 question=Diameter tolerance=0.01 node=NodeDiameter
criterion serial=324 criteria=320 order=4 question=Wall tolerance=0.01 node=NodeThickness
criterion serial=325 criteria=320 order=5 question=BoxLength tolerance=0.02 node=NodeMaxBoxSize
criterion serial=326 criteria=320 order=6 question=BoxWidth tolerance=0.02 node=NodeMaxBoxWidth
criterion serial=327 criteria=320 order=7 question=Centre tolerance=0.01 node=NodeCenterDistance
criterion serial=328 criteria=320 order=8 question=OffsetAngle tolerance=0.01 node=NodeTransitionOffsetAngle
criterion serial=329 criteria=320 order=9 question=Position tolerance=0.05 node=HorizontalPosition
criteria serial=340 name=COVERCHECKS type=Custom
criterion serial=341 criteria=340 order=1 question=Cover tolerance=0.1 pipe=Cover
criterion serial=342 criteria=340 order=2 question=Height tolerance=0.01 pipe=Height
network serial=100 name=STORM type=Gravity
node serial=101 network=100 name=MH1 type=Manhole x=1000 y=2000 z=101 floor=98.0 rim=101.0 material=203 orientation=0.25 criteria=320
node serial=102 network=100 name=JB1 type=JunctionBox x=1040 y=2000 z=98.6 floor=97.5 rim=98.6 material=205 orientation=1.2 criteria=320
node serial=103 network=100 name=HW1 type=Headwall x=1058 y=2024 z=98.0 floor=97.05 rim=98.0 material=204 criteria=320
run serial=110 network=100 name=RUN1 start=100
pipe serial=111 run=110 name=P1 from=101 to=102 startinvert=98.0 endinvert=97.6 shape=Circular material=201 criteria=300
pipe serial=112 run=110 name=P2 from=102 to=103 startinvert=97.5 endinvert=97.05 shape=Rectangular material=202 criteria=300
network serial=120 name=WATER type=Pressurized
node serial=121 network=120 name=V1 type=Fitting x=1100 y=2100 z=99 floor=97.8 rim=99
inspection serial=401 group=400 on=111 name=CROWN1 at=1020,2000,98.52 location=Crown linked=402:CROWN1D:1020,2000,98.5:12
inspection serial=403 group=420 on=112 name=INV2 at=1049,2012,97.26 location=Invert linked=404:INV2M:1049,2012,97.26:11
inspection serial=405 group=410 on=101 name=RIM1 at=1000,2000,101.02 location=ManholeSite

# A design surface: a flat plane at elevation 1 over -10..20 x -10..20 (triangulated on reading).
project serial=1
surface serial=10 name=design vertices=-10,-10,1;20,-10,1;20,20,1;-10,20,1

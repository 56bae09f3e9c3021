global using CoordinateSystemDefinition = Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
global using FieldKind = Field.FieldKind;

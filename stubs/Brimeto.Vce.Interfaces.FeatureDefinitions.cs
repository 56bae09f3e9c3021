// Stand-in for the office program's feature-definition interfaces (Brimeto.Vce.Interfaces.FeatureDefinitions). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.Interfaces.FeatureDefinitions
{
    public enum AttributeTypes
    {
        String = 0,
        PointAttributeText = String,
        Double = 1,
        PointAttributeNumeric = Double,
        Integer = 2,
        PointAttributeInteger = Integer,
        Date = 3,
        PointAttributeCode = Date,
        Time = 4,
        PointAttributeNote = Time,
        List = 5,
        PointAttributeScale = List,
        File = 6,
        PointAttributeTitle = File,
        Photo = 7,
    }
}

// Stand-in for the office program's CAD interfaces (Brimeto.Vce.Interfaces.SurveyCAD). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.Interfaces.SurveyCAD
{
    /// <summary>A line style of the project (asked about by IBagControl.SupportsNativeLineStyle).</summary>
    public interface IProjectLineStyle
    {
    }
}

// Stand-in for the office program's raw-data interfaces (Brimeto.Vce.Interfaces.RawData). Not the real one.
namespace Brimeto.Vce.Interfaces.RawData
{
    public enum HeightMeasurementMethod
    {
        VerticalDistance = 0,
    }
}

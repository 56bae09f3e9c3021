// Stand-in for the field program's unit settings (Brimeto.Notelib.Units). Not the real one:
// only the members that the project's code uses, written from its callers. The value 0 of each
// enum is the default (north azimuth; grid increasing north and east).
namespace Brimeto.Notelib.Units
{
    public enum AzimuthFormats
    {
        SouthAzimuth = 1,
    }

    public enum GridCoordinate
    {
        IncreasingSouthEast = 1,
        IncreasingSouthWest = 2,
        IncreasingNorthWest = 3,
    }
}

// Stand-in for the field program's converters (Brimeto.SCS900.Framework.Converter). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.SCS900.Framework.Converter
{
    /// <summary>How a station is written: 1234.567, 12+34.567 or 1+234.567.</summary>
    public enum StationFormats
    {
        Plain,
        PlusHundred,
        PlusThousand,
    }
}

using Brimeto.Vce.Data.RawData;

namespace Brimeto.Vce.Data.DC
{
    /// <summary>
    /// The raw-data block that one imported DC file fills.
    /// </summary>
    public class DCDataBlock : RawDataBlock
    {
    }
}

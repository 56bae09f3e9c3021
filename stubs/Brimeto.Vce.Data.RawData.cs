// Stand-in for the office program's raw-data store (Brimeto.Vce.Data.RawData). Not the real one.
namespace Brimeto.Vce.Data.RawData
{
    public class RawDataBlock
    {
    }
}

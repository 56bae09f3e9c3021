// Stand-in for the office program's construction interfaces (Brimeto.Vce.Interfaces.Construction). Not the real one.
namespace Brimeto.Vce.Interfaces.Construction
{
    public enum UtilityNetworkType
    {
        Gravity,
        Pressurized,
        Cable,
    }
}

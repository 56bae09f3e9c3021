// Stand-in for the office program's drawing interfaces (Brimeto.Vce.Graphics). Not the real one.
namespace Brimeto.Vce.Graphics
{
    public interface IBagControl
    {
    }
}

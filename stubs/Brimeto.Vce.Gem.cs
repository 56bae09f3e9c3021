// Stand-in for the office program's surface models (Brimeto.Vce.Gem). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.Gem
{
    public class Model3D
    {
    }
}

// Stand-in for the office program's linestrings (Brimeto.Vce.Alignment.Linestring). Not the real one:
// only the members that the project's code uses, written from its callers.
using Brimeto.Vce.Interfaces.SnapIn;
using PolySeg = Brimeto.Vce.Geometry.PolySeg.PolySeg;

namespace Brimeto.Vce.Alignment.Linestring
{
    /// <summary>
    /// A line entity. ComputePolySeg goes through IPolyseg, so a subclass that implements IPolyseg
    /// itself answers with its own geometry.
    /// </summary>
    public class Linestring : AlignmentBase, IPolyseg, IName
    {
        private readonly PolySeg geometry;

        public Linestring()
            : this(new PolySeg())
        {
        }

        public Linestring(PolySeg geometry)
        {
            this.geometry = geometry;
        }

        public PolySeg Geometry => geometry;

        public PolySeg ComputePolySeg()
        {
            return ((IPolyseg)this).ComputePolySeg();
        }

        PolySeg IPolyseg.ComputePolySeg()
        {
            return geometry.Copy();
        }
    }
}

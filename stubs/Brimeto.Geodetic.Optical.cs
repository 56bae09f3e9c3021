// Stand-in for the office program's optical-instrument definitions (Brimeto.Geodetic.Optical). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Collections.Generic;

namespace Brimeto.Geodetic.Optical
{
    /// <summary>The instrument mount kind; the code only casts it from the digit of the DC record.</summary>
    public enum InstrumentMountType
    {
    }

    /// <summary>The prism library, keyed by prism type.</summary>
    public class Library
    {
        private static readonly Library manager = new Library();

        private readonly Dictionary<int, Prism> myPrisms = new Dictionary<int, Prism>();

        private readonly Prism myUnknownPrism = new Prism(0.0, string.Empty);

        private Library()
        {
        }

        public static Library Manager => manager;

        /// <summary>Back to the library the engine starts with (no prisms added).</summary>
        internal void Reset()
        {
            myPrisms.Clear();
        }

        /// <summary>The prism of the given type; a prism without a default height when the type is not in the library.</summary>
        public Prism GetPrism(int prismType)
        {
            Prism prism;
            return myPrisms.TryGetValue(prismType, out prism) ? prism : myUnknownPrism;
        }
    }

    public class Prism
    {
        private readonly double myConstant;
        private readonly string myName;
        private readonly double myDefaultHeight = double.NaN;
        private bool myIsTriangulationPrism;

        internal Prism(double constant, string name)
        {
            myConstant = constant;
            myName = name;
        }

        public bool IsDefaultHeight => !double.IsNaN(myDefaultHeight);

        public double DefaultHeight => myDefaultHeight;
    }
}

// Stand-in for the office program's site-improvement materials (Brimeto.Vce.Data.Construction.Materials). Not the real one:
// only the members that the project's code uses, written from its callers.
// Pipe sizes: Diameter (circular) and Height (rectangular, user defined) are inside sizes, Thickness is the wall.
// The invert is the outside bottom of the pipe, the flowline the inside bottom (invert + wall),
// the crown the outside top (invert + inside size + two walls). A NaN wall counts as no wall.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Interfaces.Utility;

namespace Brimeto.Vce.Data.Construction.Materials
{
    public static class TakeoffSettings
    {
        private static readonly ConditionalWeakTable<Project, SiteImprovementMaterialCollection> collections = new ConditionalWeakTable<Project, SiteImprovementMaterialCollection>();

        public static SiteImprovementMaterialCollection ProvideSiteImprovementMaterialCollection(Project project)
        {
            return collections.GetValue(project, p => new SiteImprovementMaterialCollection());
        }
    }

    /// <summary>The materials of a project, each under its serial number.</summary>
    public class SiteImprovementMaterialCollection : IEnumerable<KeyValuePair<uint, object>>
    {
        private readonly Dictionary<uint, object> materials = new Dictionary<uint, object>();

        public int Count => materials.Count;

        public void Add(uint serialNumber, object material)
        {
            materials[serialNumber] = material;
        }

        public object Lookup(uint serialNumber)
        {
            object material;
            materials.TryGetValue(serialNumber, out material);
            return material;
        }

        public IEnumerator<KeyValuePair<uint, object>> GetEnumerator()
        {
            return materials.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class PipeBase
    {
        public string Material { get; set; }

        public double Thickness { get; set; }

        public bool HasBell { get; set; }

        public double UnitLength { get; set; }

        /// <summary>Inside height of the pipe's cross-section.</summary>
        protected abstract double InsideHeight { get; }

        public double InvertElevationToElevation(double invertElevation, InspectionMeasuredLocation location)
        {
            double wall = double.IsNaN(Thickness) ? 0.0 : Thickness;
            switch (location)
            {
                case InspectionMeasuredLocation.Invert:
                    return invertElevation;
                case InspectionMeasuredLocation.Flowline:
                    return invertElevation + wall;
                case InspectionMeasuredLocation.Crown:
                    return invertElevation + InsideHeight + 2.0 * wall;
                default:
                    return double.NaN;
            }
        }
    }

    public class CircularPipeSiteI : PipeBase
    {
        public double Diameter { get; set; }

        protected override double InsideHeight => Diameter;
    }

    public class RectangularShape : PipeBase
    {
        public double Width { get; set; }

        public double Height { get; set; }

        protected override double InsideHeight => Height;
    }

    public class UserDefinedUtilityShape : PipeBase
    {
        public double Height { get; set; }

        protected override double InsideHeight => Height;
    }

    public class ManholeSiteI
    {
        public double Diameter { get; set; }

        public double Thickness { get; set; }

        public double CenterDistance { get; set; }

        public bool CenterEntrance { get; set; }

        public bool IsEccentric { get; set; }

        public string MeasurementSide { get; set; }
    }

    public class HeadwallSiteI
    {
    }

    public class JunctionBox
    {
        public double CenterAngle { get; set; }

        public double CenterDistance { get; set; }

        public bool CenterEntrance { get; set; }

        public double Length { get; set; }

        public double Width { get; set; }

        public double Thickness { get; set; }
    }

    /// <summary>A fitting with the diameters of its pipe entrances.</summary>
    public class PressureFitting
    {
        public PressureFitting(params double[] diameters)
        {
            Diameter = diameters;
        }

        public double[] Diameter { get; }

        public int Count => Diameter.Length;
    }
}

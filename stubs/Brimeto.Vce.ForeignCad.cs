// Stand-in for the office program's CAD entities (Brimeto.Vce.ForeignCad). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Drawing;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Graphics;
using Brimeto.Vce.Interfaces.Point;
using Brimeto.Vce.Interfaces.SnapIn;

namespace Brimeto.Vce.ForeignCad
{
    public class Leader
    {
    }

    /// <summary>An entity drawn on a layer.</summary>
    public class ViewableEntity
    {
        private readonly Layer layer;

        public ViewableEntity(Layer layer)
        {
            this.layer = layer;
        }

        public Layer MyLayer()
        {
            return layer;
        }
    }

    /// <summary>A CAD point: drawn as a marker labelled with its id.</summary>
    public class Point : ISnapIn, IPoint, IViewMember, IRepresentGraphically
    {
        public Point()
        {
            Position = new Point3D(double.NaN, double.NaN, double.NaN);
            Visible = true;
        }

        public Point(string pointId, Point3D position, bool visible, Color color, uint layer)
        {
            PointID = pointId;
            Position = position;
            Visible = visible;
            Color = color;
            Layer = layer;
        }

        public string PointID { get; set; }

        public Point3D Position { get; set; }

        public bool Visible { get; set; }

        public Color Color { get; set; }

        public uint Layer { get; set; }

        public void Refresh(IBagControl bag, IRenderingFilter filter, IBlockRenderingContext blockContext)
        {
            OverrideByLayer layerOverride = filter == null ? null : filter.GetLayerOverride(Layer);
            if (!Visible || (layerOverride != null && !layerOverride.Visible))
            {
                return;
            }
            bag.IndependentMarker(Position.X, Position.Y, Position.Z, default(GraphicMarkerTypes), Color, PointID, Color);
        }
    }
}

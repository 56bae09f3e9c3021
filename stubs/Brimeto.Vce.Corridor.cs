// Stand-in for the office program's corridors (Brimeto.Vce.Corridor). Not the real one:
// only the members that the project's code uses, written from its callers.
// A corridor runs along the centre line of a ProfileView. Its templates stand at distances along
// that line (StationDistance, as the polyseg stations); each template node has an offset (positive
// to the right looking along the line) and a height above the centre line's elevation (the height
// is the elevation itself where the centre line has none). Between two templates with the same
// number of nodes the nodes are interpolated linearly by distance; otherwise, and before the
// first or after the last template, the nearest preceding (or the first) template holds. The centre
// line's elevation at a distance comes from the ProfileView's vertical polyseg.
using System;
using System.Collections.Generic;
using Brimeto.Vce.Alignment;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.SnapIn;
using PolySeg = Brimeto.Vce.Geometry.PolySeg.PolySeg;
using PolySegSegment = Brimeto.Vce.Geometry.PolySeg.Segment.Segment;

namespace Brimeto.Vce.Corridor
{
    public interface IVirtualTemplateNode
    {
        string TemplateLabel { get; }
    }

    public interface IManifestedTemplateNode
    {
        double Offset { get; }

        double Elevation { get; }

        Point3D Coordinate { get; }

        IVirtualTemplateNode VirtualNode { get; }
    }

    public interface IManifestedTemplateSegment
    {
        IManifestedTemplateNode Node1 { get; }

        IManifestedTemplateNode Node2 { get; }

        bool IsMemberOfLevel(uint levelId);
    }

    public interface IManifestedTemplate
    {
        Point3D Center { get; }

        IEnumerable<IManifestedTemplateSegment> Segments { get; }
    }

    /// <summary>A node of a template definition.</summary>
    public class TemplateNode
    {
        public TemplateNode(string label, double offset, double height)
        {
            Label = label;
            Offset = offset;
            Height = height;
        }

        public string Label { get; }

        public double Offset { get; }

        public double Height { get; }
    }

    /// <summary>A segment of a template definition: two node indices and the levels it belongs to.</summary>
    public class TemplateSegment
    {
        public TemplateSegment(int node1, int node2, params uint[] levels)
        {
            Node1 = node1;
            Node2 = node2;
            Levels = levels;
        }

        public int Node1 { get; }

        public int Node2 { get; }

        public uint[] Levels { get; }
    }

    /// <summary>A template placed at a distance along the corridor.</summary>
    public class TemplateBase
    {
        public TemplateBase(double stationDistance, IList<TemplateNode> nodes, IList<TemplateSegment> segments)
        {
            StationDistance = stationDistance;
            Nodes = nodes;
            Segments = segments;
        }

        public double StationDistance { get; }

        public IList<TemplateNode> Nodes { get; }

        public IList<TemplateSegment> Segments { get; }

        internal Corridor Corridor { get; set; }

        /// <summary>The template made at its own distance; null until it belongs to a corridor, or off the centre line.</summary>
        public IManifestedTemplate ManifestedTemplate => Corridor?.ManifestedRawData(StationDistance).ManifestedTemplate;
    }

    public class VirtualTemplateNode : IVirtualTemplateNode
    {
        public VirtualTemplateNode(string templateLabel)
        {
            TemplateLabel = templateLabel;
        }

        public string TemplateLabel { get; }
    }

    public class ManifestedTemplateNode : IManifestedTemplateNode
    {
        public ManifestedTemplateNode(double offset, double elevation, Point3D coordinate, IVirtualTemplateNode virtualNode)
        {
            Offset = offset;
            Elevation = elevation;
            Coordinate = coordinate;
            VirtualNode = virtualNode;
        }

        public double Offset { get; }

        public double Elevation { get; }

        public Point3D Coordinate { get; }

        public IVirtualTemplateNode VirtualNode { get; }
    }

    public class ManifestedTemplateSegment : IManifestedTemplateSegment
    {
        private readonly uint[] levels;

        public ManifestedTemplateSegment(IManifestedTemplateNode node1, IManifestedTemplateNode node2, uint[] levels)
        {
            Node1 = node1;
            Node2 = node2;
            this.levels = levels;
        }

        public IManifestedTemplateNode Node1 { get; }

        public IManifestedTemplateNode Node2 { get; }

        public bool IsMemberOfLevel(uint levelId)
        {
            return Array.IndexOf(levels, levelId) >= 0;
        }
    }

    public class ManifestedTemplate : IManifestedTemplate
    {
        public ManifestedTemplate(Point3D center, IEnumerable<IManifestedTemplateSegment> segments)
        {
            Center = center;
            Segments = segments;
        }

        public Point3D Center { get; }

        public IEnumerable<IManifestedTemplateSegment> Segments { get; }
    }

    /// <summary>What the corridor holds at a distance.</summary>
    public class CorridorRawData
    {
        public CorridorRawData(IManifestedTemplate manifestedTemplate)
        {
            ManifestedTemplate = manifestedTemplate;
        }

        /// <summary>Null when the corridor has no template or the distance is off its centre line.</summary>
        public IManifestedTemplate ManifestedTemplate { get; }
    }

    /// <summary>A surface of a corridor, shown at one of its levels.</summary>
    public class CorridorSurface : Model3D
    {
        public CorridorSurface(uint serialNumber, uint activeLevelId)
            : base(serialNumber)
        {
            ActiveLevelId = activeLevelId;
        }

        public uint ActiveLevelId { get; }
    }

    public class Corridor : ISnapIn
    {
        private readonly List<TemplateBase> templates = new List<TemplateBase>();

        private readonly List<CorridorSurface> surfaces = new List<CorridorSurface>();

        public Corridor(uint serialNumber, ProfileView alignment)
        {
            SerialNumber = serialNumber;
            Alignment = alignment;
        }

        public uint SerialNumber { get; }

        /// <summary>The centre line.</summary>
        public ProfileView Alignment { get; }

        /// <summary>The serial number of the centre line's ProfileView.</summary>
        public uint HorizontalAlignmentSerialNumber => Alignment.SerialNumber;

        /// <summary>The world view that holds the corridor.</summary>
        public object Site { get; set; }

        public IList<TemplateBase> Templates => templates.AsReadOnly();

        public TemplateBase FirstTemplate => templates.Count > 0 ? templates[0] : null;

        public TemplateBase LastTemplate => templates.Count > 0 ? templates[templates.Count - 1] : null;

        public int CorridorSurfacesCount => surfaces.Count;

        public object GetSite()
        {
            return Site;
        }

        public IList<CorridorSurface> GetCorridorSurfaces()
        {
            return surfaces.AsReadOnly();
        }

        public void AddSurface(CorridorSurface surface)
        {
            surfaces.Add(surface);
        }

        /// <summary>Adds a template; templates are kept in order of distance.</summary>
        public void AddTemplate(TemplateBase template)
        {
            template.Corridor = this;
            int at = templates.FindIndex(t => t.StationDistance > template.StationDistance);
            templates.Insert(at < 0 ? templates.Count : at, template);
        }

        /// <summary>The template made at <paramref name="station"/> (a distance along the centre line).</summary>
        public CorridorRawData ManifestedRawData(double station)
        {
            if (templates.Count == 0)
            {
                return new CorridorRawData(null);
            }
            PolySeg centreLine = Alignment.ComputePolySeg();
            if (!centreLine.FindPointFromStation(station, out PolySegSegment _, out double _, out Point3D centre, out Vector3D tangent))
            {
                return new CorridorRawData(null);
            }

            int before = templates.FindLastIndex(t => t.StationDistance <= station);
            TemplateBase template = templates[Math.Max(0, before)];
            TemplateBase next = before >= 0 && before + 1 < templates.Count ? templates[before + 1] : null;
            double f = 0.0;
            if (next != null && next.Nodes.Count == template.Nodes.Count && next.StationDistance > template.StationDistance)
            {
                f = (station - template.StationDistance) / (next.StationDistance - template.StationDistance);
            }
            else
            {
                next = template;
            }

            double profileElevation = Alignment.ElevationAt(station);
            if (!double.IsNaN(profileElevation))
            {
                centre.Z = profileElevation;
            }
            bool centreHasElevation = !double.IsNaN(centre.Z) && centre.Z != -9.99e+27;
            double baseElevation = centreHasElevation ? centre.Z : 0.0;
            List<IManifestedTemplateNode> nodes = new List<IManifestedTemplateNode>();
            for (int i = 0; i < template.Nodes.Count; i++)
            {
                TemplateNode a = template.Nodes[i];
                TemplateNode b = next.Nodes[i];
                double offset = a.Offset + f * (b.Offset - a.Offset);
                double elevation = baseElevation + a.Height + f * (b.Height - a.Height);
                Point3D coordinate = new Point3D(centre.X + offset * tangent.Y, centre.Y - offset * tangent.X, elevation);
                nodes.Add(new ManifestedTemplateNode(offset, elevation, coordinate, new VirtualTemplateNode(a.Label)));
            }
            List<IManifestedTemplateSegment> segments = new List<IManifestedTemplateSegment>();
            foreach (TemplateSegment segment in template.Segments)
            {
                segments.Add(new ManifestedTemplateSegment(nodes[segment.Node1], nodes[segment.Node2], segment.Levels));
            }
            return new CorridorRawData(new ManifestedTemplate(centre, segments));
        }
    }
}

// Stand-in for the office program's utility networks (Brimeto.Vce.Utility). Not the real one:
// only the members that the project's code uses, written from its callers.
// Plan coordinates: Point3D.X is the easting, Point3D.Y the northing. A line runs from its start node through its
// vertices to its end node; its stations are horizontal distances from the start node, and its invert elevation
// changes linearly with the station from StartInvert to EndInvert. A run's stations start at StartStation and
// follow its lines in their order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Vce.Core;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Graphics;
using Brimeto.Vce.Interfaces.Construction;
using Brimeto.Vce.Interfaces.SnapIn;
using Brimeto.Vce.Interfaces.Utility;
using PolySeg = Brimeto.Vce.Geometry.PolySeg.PolySeg;

namespace Brimeto.Vce.Utility
{
    public enum UtilityNodeType
    {
        Fitting = 0,
        Connector = Fitting,
        Headwall = 1,
        MaintenanceHole = 2,
        Manhole = MaintenanceHole,
        Rounded = MaintenanceHole,
        MaintenanceHoleEccentric = 3,
        CatchBasin = MaintenanceHoleEccentric,
        Rectangular = MaintenanceHoleEccentric,
        JunctionBox = 4,
        Transition = JunctionBox,
    }

    public enum UtilityLineType
    {
        Circular,
        Rectangular,
        UserDefined,
    }

    public enum UtilityNodeProperty
    {
        NodeHorizontalControl,
        HorizontalPosition = NodeHorizontalControl,
        NodeFloorElevation,
        NodeRimElevation,
        NodeCenterDistance,
        NodeThickness,
        NodePipeEntrance1,
        NodePipeEntrance2,
        NodePipeEntrance3,
        NodePipeEntrance4,
        NodeMaxBoxSize,
        NodeMaxBoxWidth,
        NodeDrainageDirection,
        NodeTransitionOffsetAngle,
        NodeSiteClass,
        NodeColor,
        NodeDiameter,
        NodeName,
        Max,
    }

    public enum UtilityPipeProperty
    {
        Alignment,
        Diameter,
        Material,
        MaterialClass,
        Color,
        Thickness,
        SlopeRatio,
        Slope = SlopeRatio,
        SlopePercent,
        MinimumSlope = SlopePercent,
        Invert,
        Flowline,
        Crown,
        Width,
        Height,
        Depth,
        Cover,
        HorizontalPosition,
        XyCoordinates = HorizontalPosition,
    }

    public enum InspectionPropertyType
    {
        CollectionGuid,
        Custom,
    }

    public enum InspectionResultStates
    {
        Passed,
        Failed,
    }

    /// <summary>A utility network: its nodes, runs and loose lines.</summary>
    public class UtilityNetwork : ISnapIn, IName, IMemberManagement
    {
        private readonly List<ISnapIn> members = new List<ISnapIn>();

        public UtilityNetwork(Project project, Guid guid, string name, UtilityNetworkType networkType)
        {
            Project = project;
            Guid = guid;
            Name = name;
            NetworkType = networkType;
        }

        public Project Project { get; }

        public Guid Guid { get; }

        public string Name { get; set; }

        public UtilityNetworkType NetworkType { get; set; }

        public IList<ISnapIn> Members => members;

        public void Add(ISnapIn member)
        {
            members.Add(member);
        }

        public IEnumerator GetEnumerator()
        {
            return members.GetEnumerator();
        }
    }

    /// <summary>The site improvement (pipe or structure kind) of a line or node, with its inspection criteria collections.</summary>
    public class UtilityBase
    {
        private readonly List<ISnapIn> inspectionCriteria = new List<ISnapIn>();

        public UtilityBase(uint serialNumber, string className)
        {
            SerialNumber = serialNumber;
            Class = className;
        }

        public uint SerialNumber { get; }

        public string Class { get; set; }

        public void AddInspectionCriteria(ISnapIn criteriaCollection)
        {
            inspectionCriteria.Add(criteriaCollection);
        }

        public List<ISnapIn> GetInspectionCriteria()
        {
            return new List<ISnapIn>(inspectionCriteria);
        }
    }

    /// <summary>A node of a network; its plan position is the CAD point's Position.</summary>
    public class UtilityNode : Brimeto.Vce.ForeignCad.Point, ISnapIn, IName, IViewMember, IPipingGeometry
    {
        public UtilityNode(UtilityNetwork network, Guid guid, string name, UtilityNodeType nodeType, Point3D position)
        {
            UtilityNetwork = network;
            Guid = guid;
            Name = name;
            NodeType = nodeType;
            Position = position;
        }

        public UtilityNetwork UtilityNetwork { get; }

        public Guid Guid { get; }

        public string Name { get; set; }

        public UtilityNodeType NodeType { get; set; }

        public Point3D Point0 => Position;

        public double FloorElevation { get; set; }

        public double RimElevation { get; set; }

        /// <summary>Radians.</summary>
        public double Orientation { get; set; }

        public UtilityNetworkType NetworkType => UtilityNetwork.NetworkType;

        public uint MaterialProperties { get; set; }

        public UtilityBase SiteImprovement { get; set; }

        public InspectionCriteriaCollection InspectionCriteria { get; set; }

        public Project MyProject()
        {
            return UtilityNetwork.Project;
        }
    }

    public class UtilityLine : Brimeto.Vce.Alignment.Linestring.Linestring, ISnapIn, IName, IPolyseg, IHorizontalPolyseg, IVerticalPolyseg, IViewMember, IPipingGeometry
    {
        public UtilityLine(UtilityNetwork network, Guid guid, string name, UtilityNode startNode, UtilityNode endNode, double startInvert, double endInvert)
        {
            UtilityNetwork = network;
            Guid = guid;
            Name = name;
            StartNode = startNode;
            EndNode = endNode;
            StartInvert = startInvert;
            EndInvert = endInvert;
            Vertices = new Point3D[0];
            Visible = true;
            Color = Color.Empty;
        }

        public UtilityNetwork UtilityNetwork { get; }

        public Guid Guid { get; }

        public UtilityNode StartNode { get; }

        public UtilityNode EndNode { get; }

        public double StartInvert { get; set; }

        public double EndInvert { get; set; }

        /// <summary>Plan positions between the start and the end node.</summary>
        public Point3D[] Vertices { get; set; }

        public UtilityLineType LineType { get; set; }

        public UtilityNetworkType NetworkType => UtilityNetwork.NetworkType;

        public uint MaterialProperties { get; set; }

        public UtilityBase SiteImprovement { get; set; }

        public InspectionCriteriaCollection InspectionCriteria { get; set; }

        public bool Visible { get; set; }

        public Color Color { get; set; }

        public uint Layer { get; set; }

        public Project CurrentProject => UtilityNetwork.Project;

        /// <summary>Horizontal length from the start node to the end node.</summary>
        public double Length => PlanGeometry.Length(PlanPoints());

        /// <summary>Rise of the invert over the horizontal length.</summary>
        public double Slope => (EndInvert - StartInvert) / Length;

        /// <summary>Station of the point's projection onto the line.</summary>
        public double Station(Point3D point)
        {
            double station;
            double distance;
            bool within;
            PlanGeometry.Project(PlanPoints(), point, out station, out distance, out within);
            return station;
        }

        /// <summary>The line in plan with the invert elevation as Z, stationed from 0 at the start node.</summary>
        public new PolySeg ComputePolySeg()
        {
            Point3D[] plan = PlanPoints();
            Point3D[] points = new Point3D[plan.Length];
            double station = 0.0;
            for (int i = 0; i < plan.Length; i++)
            {
                if (i > 0)
                {
                    station += PlanGeometry.Distance(plan[i - 1], plan[i]);
                }
                points[i] = new Point3D(plan[i].X, plan[i].Y, InvertAt(station));
            }
            PolySeg polySeg = new PolySeg();
            polySeg.Add(points);
            polySeg.ComputeStationing();
            return polySeg;
        }

        /// <summary>The invert profile: X is the station, Y the invert elevation.</summary>
        public PolySeg ComputeVerticalPolySeg()
        {
            double length = Length;
            PolySeg polySeg = new PolySeg();
            polySeg.Add(new[] { new Point3D(0.0, StartInvert, 0.0), new Point3D(length, EndInvert, 0.0) });
            polySeg.ComputeStationing();
            return polySeg;
        }

        internal Point3D[] PlanPoints()
        {
            List<Point3D> points = new List<Point3D>();
            points.Add(StartNode.Position);
            points.AddRange(Vertices);
            points.Add(EndNode.Position);
            return points.ToArray();
        }

        internal double InvertAt(double station)
        {
            double length = Length;
            if (length <= 0.0)
            {
                return StartInvert;
            }
            double t = Math.Max(0.0, Math.Min(1.0, station / length));
            return StartInvert + t * (EndInvert - StartInvert);
        }

        public class UtilityLineProperties
        {
            private readonly UtilityLine line;

            public UtilityLineProperties(UtilityLine line)
            {
                this.line = line;
            }

            /// <summary>Invert elevation at a station of the line.</summary>
            public double Elevation(double station)
            {
                return Elevation(station, EndElevationType.Position);
            }

            public double Elevation(double station, EndElevationType type)
            {
                if (double.IsNaN(station))
                {
                    return double.NaN;
                }
                return line.InvertAt(station);
            }
        }
    }

    /// <summary>A chain of utility lines, each starting at the node where the previous one ends.</summary>
    public class UtilityRun : ISnapIn, IName, IMemberManagement
    {
        private readonly List<object> lines = new List<object>();

        public UtilityRun(UtilityNetwork network, Guid guid, string name)
        {
            UtilityNetwork = network;
            Guid = guid;
            Name = name;
        }

        public UtilityNetwork UtilityNetwork { get; }

        public Guid Guid { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double StartStation { get; set; }

        public int Count => lines.Count;

        public void Add(UtilityLine line)
        {
            lines.Add(line);
        }

        public object At(int index)
        {
            return lines[index];
        }

        public IEnumerator GetEnumerator()
        {
            return lines.GetEnumerator();
        }

        public bool IsSorted()
        {
            for (int i = 1; i < lines.Count; i++)
            {
                UtilityLine previous = lines[i - 1] as UtilityLine;
                UtilityLine line = lines[i] as UtilityLine;
                if (previous == null || line == null || previous.EndNode != line.StartNode)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Orders the lines into one chain from the line whose start node ends no other line; leaves them as they are when they form no single chain.</summary>
        public void SortRun()
        {
            List<UtilityLine> all = lines.OfType<UtilityLine>().ToList();
            if (all.Count != lines.Count || all.Count == 0)
            {
                return;
            }
            List<UtilityLine> firsts = all.Where(l => !all.Any(o => o != l && o.EndNode == l.StartNode)).ToList();
            if (firsts.Count != 1)
            {
                return;
            }
            List<UtilityLine> chain = new List<UtilityLine> { firsts[0] };
            List<UtilityLine> rest = all.Where(l => l != firsts[0]).ToList();
            while (rest.Count > 0)
            {
                UtilityLine next = rest.FirstOrDefault(l => l.StartNode == chain[chain.Count - 1].EndNode);
                if (next == null)
                {
                    return;
                }
                chain.Add(next);
                rest.Remove(next);
            }
            lines.Clear();
            lines.AddRange(chain);
        }

        /// <summary>
        /// Station along the run of the point's projection onto the nearest line. With nearest false, only lines
        /// the point projects within count; NaN when there is none.
        /// </summary>
        public double Station(Point3D point, bool nearest)
        {
            double result = double.NaN;
            double best = double.PositiveInfinity;
            double offset = StartStation;
            foreach (UtilityLine line in lines.OfType<UtilityLine>())
            {
                double station;
                double distance;
                bool within;
                Point3D[] plan = line.PlanPoints();
                PlanGeometry.Project(plan, point, out station, out distance, out within);
                if ((nearest || within) && distance < best)
                {
                    best = distance;
                    result = offset + station;
                }
                offset += PlanGeometry.Length(plan);
            }
            return result;
        }
    }

    public class InspectionCriteria
    {
        public InspectionCriteria(Guid guid, uint serialNumber, int order, string question, double tolerance)
        {
            Guid = guid;
            SerialNumber = serialNumber;
            Order = order;
            Question = question;
            Tolerance = tolerance;
        }

        public Guid Guid { get; }

        public uint SerialNumber { get; }

        public int Order { get; set; }

        public string Question { get; set; }

        public double Tolerance { get; set; }

        public UtilityNodeProperty NodeProperty { get; set; }

        public UtilityPipeProperty PipeProperty { get; set; }
    }

    public class InspectionCriteriaCollection : EntityContainerAsList, ISnapIn, IEnumerable<InspectionCriteria>
    {
        public InspectionCriteriaCollection(Guid guid, string name, InspectionPropertyType propertyType)
        {
            Guid = guid;
            Name = name;
            PropertyType = propertyType;
        }

        public Guid Guid { get; }

        public string Name { get; set; }

        public InspectionPropertyType PropertyType { get; set; }

        public void Add(InspectionCriteria criterion)
        {
            base.Add(criterion);
        }

        public new IEnumerator<InspectionCriteria> GetEnumerator()
        {
            IEnumerator entities = base.GetEnumerator();
            while (entities.MoveNext())
            {
                yield return (InspectionCriteria)entities.Current;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The inspection criteria collections and inspection groups of a project.</summary>
    public class InspectionCollection : IEnumerable
    {
        private static readonly ConditionalWeakTable<Project, InspectionCollection> collections = new ConditionalWeakTable<Project, InspectionCollection>();

        private readonly List<object> items = new List<object>();

        public static InspectionCollection ProvideInspectionCollection(Project project)
        {
            return collections.GetValue(project, p => new InspectionCollection());
        }

        public void Add(object item)
        {
            items.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class UtilityInspectionGroup
    {
        private readonly List<UtilityInspection> inspections = new List<UtilityInspection>();

        public UtilityInspectionGroup(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public void Add(UtilityInspection inspection)
        {
            inspections.Add(inspection);
        }

        public IEnumerable<UtilityInspection> Inspections()
        {
            return inspections;
        }
    }

    /// <summary>An inspection made on a line or node; drawn as a marker at its position.</summary>
    public class UtilityInspection : ISnapIn, IRepresentGraphically
    {
        public UtilityInspection(Guid guid, string name, UtilityInspectionGroup group, IPipingGeometry inspectionGeometry, Point3D position)
        {
            Guid = guid;
            Name = name;
            Group = group;
            InspectionGeometry = inspectionGeometry;
            Position = position;
            LinkedUtilityInspections = new List<linkedUtilityInspection>();
        }

        public Guid Guid { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid ResultID { get; set; }

        public Point3D Position { get; set; }

        public DateTime RecordedTime { get; set; }

        public bool Reinspect { get; set; }

        public UtilityInspectionGroup Group { get; }

        public IPipingGeometry InspectionGeometry { get; }

        public InspectionResultStates InspectionState { get; set; }

        public InspectionMeasuredLocation MeasuredRelativePosition { get; set; }

        public string Notes { get; set; }

        public string PhotographPaths { get; set; }

        public List<linkedUtilityInspection> LinkedUtilityInspections { get; }

        public void Refresh(IBagControl bag, IRenderingFilter filter, IBlockRenderingContext blockContext)
        {
            bag.IndependentMarker(Position.X, Position.Y, Position.Z, default(GraphicMarkerTypes), Color.Empty, Name, Color.Empty);
        }
    }

    /// <summary>An inspection record linked to a utility inspection; eDataGroup 11 measured, 12 design, 13 auto-saved.</summary>
    public class linkedUtilityInspection
    {
        public linkedUtilityInspection(Guid guid, string name, Point3D position, int eDataGroup)
        {
            Guid = guid;
            Name = name;
            Position = position;
            this.eDataGroup = eDataGroup;
        }

        public Guid Guid { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Point3D Position { get; set; }

        public DateTime RecordedTime { get; set; }

        public int eDataGroup { get; set; }
    }

    internal static class PlanGeometry
    {
        public static double Distance(Point3D a, Point3D b)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double Length(Point3D[] points)
        {
            double length = 0.0;
            for (int i = 1; i < points.Length; i++)
            {
                length += Distance(points[i - 1], points[i]);
            }
            return length;
        }

        /// <summary>
        /// Nearest point in plan on the chain of points: its station from the first point, its distance from the
        /// point, and whether the point lies neither before the start nor past the end.
        /// </summary>
        public static void Project(Point3D[] points, Point3D point, out double station, out double distance, out bool within)
        {
            station = double.NaN;
            distance = double.PositiveInfinity;
            within = false;
            double start = 0.0;
            for (int i = 1; i < points.Length; i++)
            {
                Point3D a = points[i - 1];
                Point3D b = points[i];
                double dx = b.X - a.X;
                double dy = b.Y - a.Y;
                double length2 = dx * dx + dy * dy;
                double length = Math.Sqrt(length2);
                double t = length2 > 0.0 ? ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / length2 : 0.0;
                bool beforeStart = i == 1 && t < 0.0;
                bool pastEnd = i == points.Length - 1 && t > 1.0;
                double clamped = Math.Max(0.0, Math.Min(1.0, t));
                double fx = a.X + clamped * dx - point.X;
                double fy = a.Y + clamped * dy - point.Y;
                double d = Math.Sqrt(fx * fx + fy * fy);
                if (d < distance)
                {
                    distance = d;
                    station = start + clamped * length;
                    within = !beforeStart && !pastEnd;
                }
                start += length;
            }
        }
    }
}

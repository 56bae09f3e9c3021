// Stand-in for the office program's surface models (Brimeto.Vce.Gem). Not the real one:
// only the members that the project's code uses, written from its callers.
// Surfaces are TINs in plan X, Y with heights Z; triangles are kept counter-clockwise in X-right, Y-up.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.SnapIn;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Triangulate;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using PolySeg = Brimeto.Vce.Geometry.PolySeg.PolySeg;
using Segment = Brimeto.Vce.Geometry.PolySeg.Segment.Segment;

namespace Brimeto.Vce.Gem
{
    public class Model3D : ISnapIn
    {
        public enum MergeType
        {
            GridBuilt = 0,
        }

        private readonly List<Point3D> vertices = new List<Point3D>();
        private readonly List<int[]> breaklines = new List<int[]>();
        private readonly List<int[]> triangles = new List<int[]>();
        private Dictionary<long, int[]> edgeOwners;
        private NetTopologySuite.Index.Strtree.STRtree<int> triangleIndex;

        public Model3D()
        {
        }

        public Model3D(uint serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public uint SerialNumber { get; }

        public string Name { get; set; } = string.Empty;

        public int NumberOfVertices => vertices.Count;

        public int NumberOfTriangles => triangles.Count;

        public IReadOnlyList<Point3D> Vertices => vertices;

        /// <summary>Each entry holds the three vertex ids of a triangle.</summary>
        public IReadOnlyList<int[]> Triangles => triangles;

        /// <summary>Each entry holds the two vertex ids of a breakline.</summary>
        public IReadOnlyList<int[]> Breaklines => breaklines;

        public double MinElevation => vertices.Count == 0 ? double.NaN : vertices.Min(v => v.Z);

        public double MaxElevation => vertices.Count == 0 ? double.NaN : vertices.Max(v => v.Z);

        public void SetTriangulation(IEnumerable<Point3D> newVertices, IEnumerable<int[]> newTriangles, IEnumerable<int[]> newBreaklines)
        {
            vertices.Clear();
            vertices.AddRange(newVertices);
            triangles.Clear();
            triangles.AddRange(newTriangles.Select(t => new[] { t[0], t[1], t[2] }));
            breaklines.Clear();
            if (newBreaklines != null)
            {
                breaklines.AddRange(newBreaklines.Select(b => new[] { b[0], b[1] }));
            }
            edgeOwners = null;
            triangleIndex = null;
        }

        public GemBatchBuilder GetGemBatchBuilder()
        {
            return new GemBatchBuilder(this);
        }

        /// <summary>Triangulates the vertices (Delaunay, conforming to the breaklines); a closed breakline ring around every vertex clips the surface.</summary>
        public bool ConstructSurface()
        {
            List<int[]> built = Tin.Triangulate(vertices, breaklines);
            triangles.Clear();
            triangles.AddRange(built);
            edgeOwners = null;
            triangleIndex = null;
            return triangles.Count > 0;
        }

        internal void Append(IEnumerable<Point3D> newVertices, IEnumerable<int[]> newBreaklines)
        {
            vertices.AddRange(newVertices);
            breaklines.AddRange(newBreaklines);
        }

        public void GetLimits(out Point3D min, out Point3D max)
        {
            if (vertices.Count == 0)
            {
                throw new InvalidOperationException("The surface has no vertices.");
            }
            min = new Point3D(vertices.Min(v => v.X), vertices.Min(v => v.Y), vertices.Min(v => v.Z));
            max = new Point3D(vertices.Max(v => v.X), vertices.Max(v => v.Y), vertices.Max(v => v.Z));
        }

        public void GetTriangleVertex(int triangle, byte corner, out int vertex, out Point3D point)
        {
            vertex = triangles[triangle][corner];
            point = vertices[vertex];
        }

        /// <summary>The triangle across the edge from <paramref name="corner"/> to the next corner, -1 when that edge is on the outline.</summary>
        public void GetTriangleAdjacent(int triangle, byte corner, out int adjacentTriangle, out byte adjacentCorner)
        {
            int a = triangles[triangle][corner];
            int b = triangles[triangle][(corner + 1) % 3];
            adjacentTriangle = -1;
            adjacentCorner = 0;
            foreach (int other in EdgeOwners()[EdgeKey(a, b)])
            {
                if (other == triangle)
                {
                    continue;
                }
                adjacentTriangle = other;
                for (byte c = 0; c < 3; c++)
                {
                    if (triangles[other][c] == b && triangles[other][(c + 1) % 3] == a)
                    {
                        adjacentCorner = c;
                    }
                }
            }
        }

        /// <summary>The point of the surface above or below <paramref name="point"/>.</summary>
        public bool PickSurface(Point3D point, out Point3D pointOnSurface)
        {
            double z = ElevationAt(point.X, point.Y);
            pointOnSurface = new Point3D(point.X, point.Y, z);
            return !double.IsNaN(z);
        }

        internal double ElevationAt(double x, double y)
        {
            foreach (int i in TrianglesNear(new Envelope(x, x, y, y)))
            {
                int[] t = triangles[i];
                double z;
                if (Tin.InterpolateInTriangle(vertices[t[0]], vertices[t[1]], vertices[t[2]], x, y, out z))
                {
                    return z;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// The surface along the line: a 3-D polyseg through the points where the line enters the surface,
        /// crosses its triangle edges and leaves it; null when the line does not cross the surface.
        /// </summary>
        public PolySeg Profile(PolySeg line, bool closed)
        {
            List<Point3D> path = new List<Point3D>();
            for (Segment segment = line.FirstSegment; segment != null; segment = line.Next(segment))
            {
                Point3D begin = segment.BeginPoint;
                Point3D end = segment.EndPoint;
                line.ConvertToWCS(ref begin);
                line.ConvertToWCS(ref end);
                List<double> cuts = new List<double> { 0.0, 1.0 };
                foreach (long key in EdgeOwners().Keys)
                {
                    Point3D p = vertices[(int)(key >> 32)];
                    Point3D q = vertices[(int)(key & 0xffffffff)];
                    double t;
                    if (Tin.SegmentCrossing(begin, end, p, q, out t))
                    {
                        cuts.Add(t);
                    }
                }
                cuts.Sort();
                foreach (double t in cuts)
                {
                    double x = begin.X + t * (end.X - begin.X);
                    double y = begin.Y + t * (end.Y - begin.Y);
                    double z = ElevationAt(x, y);
                    if (double.IsNaN(z))
                    {
                        continue;
                    }
                    Point3D point = new Point3D(x, y, z);
                    if (path.Count == 0 || Tin.Distance2D(path[path.Count - 1], point) > Tin.Tolerance)
                    {
                        path.Add(point);
                    }
                }
            }
            if (path.Count < 2)
            {
                return null;
            }
            PolySeg profile = new PolySeg();
            profile.Add(path.ToArray());
            profile.ComputeStationing();
            return profile;
        }

        /// <summary>Plan and surface (3-D) area of the triangles, inside the boundary polygon when one is given.</summary>
        public Gem.Statistics GetStatistics(Point3D[] boundary, double[] contourElevations)
        {
            Polygon clip = boundary == null ? null : Tin.ToPolygon(boundary);
            double plan = 0.0;
            double surface = 0.0;
            foreach (int[] t in triangles)
            {
                Point3D a = vertices[t[0]];
                Point3D b = vertices[t[1]];
                Point3D c = vertices[t[2]];
                double triPlan = Math.Abs(Tin.PlanArea2(a, b, c)) / 2.0;
                if (triPlan <= 0.0)
                {
                    continue;
                }
                double triSurface = Tin.SurfaceArea(a, b, c);
                double part = clip == null ? triPlan : Tin.ToPolygon(new[] { a, b, c }).Intersection(clip).Area;
                plan += part;
                surface += triSurface * part / triPlan;
            }
            return new Gem.Statistics(plan, surface);
        }

        /// <summary>The outer outline of the surface as a closed ring of vertices (the first point repeated at the end).</summary>
        public Point3D[] ExtractOutlines()
        {
            List<List<int>> rings = Tin.OutlineRings(triangles);
            List<int> outer = null;
            double outerArea = -1.0;
            foreach (List<int> ring in rings)
            {
                double area = Math.Abs(Tin.RingArea(ring.Select(i => vertices[i]).ToList()));
                if (area > outerArea)
                {
                    outer = ring;
                    outerArea = area;
                }
            }
            if (outer == null)
            {
                return new Point3D[0];
            }
            List<Point3D> points = outer.Select(i => vertices[i]).ToList();
            points.Add(points[0]);
            return points.ToArray();
        }

        /// <summary>
        /// Cut and fill of <paramref name="surface"/> against the reference that the settings choose: the base TIN
        /// (method3), the elevation zDatum (AgainstElevation) or the horizontal plane at the mean height of the
        /// surface's outline (AgainstFlatModel); verticalAdjustment raises the reference. Fill is where the surface is
        /// above the reference, cut where it is below. The isopach receives the difference surface - reference.
        /// </summary>
        public static void ComputeVolumes(DtmVolumes.Settings settings, Model3D baseModel, Model3D surface, Model3D isopach, out DtmVolumes.Results results)
        {
            Polygon clip = settings.boundary == null ? null : Tin.ToPolygon(settings.boundary);
            double cut = 0.0;
            double fill = 0.0;
            List<Point3D[]> pieces = new List<Point3D[]>();
            if (settings.method == DtmVolumes.Method.method3)
            {
                foreach (int[] st in surface.triangles)
                {
                    Point3D[] s = { surface.vertices[st[0]], surface.vertices[st[1]], surface.vertices[st[2]] };
                    Envelope envelope = new Envelope();
                    foreach (Point3D p in s)
                    {
                        envelope.ExpandToInclude(p.X, p.Y);
                    }
                    foreach (int bi in baseModel.TrianglesNear(envelope))
                    {
                        int[] bt = baseModel.triangles[bi];
                        Point3D[] b = { baseModel.vertices[bt[0]], baseModel.vertices[bt[1]], baseModel.vertices[bt[2]] };
                        List<Point3D> overlap = Tin.ClipConvex(s, b);
                        if (overlap.Count < 3)
                        {
                            continue;
                        }
                        Point3D[] piece = overlap.Select(p => new Point3D(p.X, p.Y,
                            Tin.PlaneZ(s, p.X, p.Y) - Tin.PlaneZ(b, p.X, p.Y) - settings.verticalAdjustment)).ToArray();
                        pieces.Add(piece);
                    }
                }
            }
            else
            {
                double reference;
                if (settings.method == DtmVolumes.Method.AgainstElevation)
                {
                    reference = settings.zDatum;
                }
                else
                {
                    Point3D[] outline = surface.ExtractOutlines();
                    reference = outline.Take(Math.Max(outline.Length - 1, 0)).Select(p => p.Z).DefaultIfEmpty(double.NaN).Average();
                }
                reference += settings.verticalAdjustment;
                foreach (int[] st in surface.triangles)
                {
                    pieces.Add(new[] { surface.vertices[st[0]], surface.vertices[st[1]], surface.vertices[st[2]] }
                        .Select(p => new Point3D(p.X, p.Y, p.Z - reference)).ToArray());
                }
            }

            List<Point3D[]> isopachTriangles = new List<Point3D[]>();
            foreach (Point3D[] piece in pieces)
            {
                foreach (Point3D[] part in clip == null ? new List<Point3D[]> { piece } : Tin.ClipToPolygon(piece, clip))
                {
                    fill += Tin.Integrate(Tin.ClipByHeight(part, true));
                    cut += Tin.Integrate(Tin.ClipByHeight(part, false));
                    for (int i = 1; i + 1 < part.Length; i++)
                    {
                        isopachTriangles.Add(new[] { part[0], part[i], part[i + 1] });
                    }
                }
            }
            if (isopach != null)
            {
                isopach.SetFromTriangles(isopachTriangles);
            }
            results = new DtmVolumes.Results(new[] { cut }, new[] { fill });
        }

        /// <summary>
        /// Builds <paramref name="merged"/>: the measured surface where it exists, the initial surface elsewhere.
        /// The merged TIN is the Delaunay triangulation of the measured vertices and of the initial vertices outside the
        /// measured surface, conforming to the measured outline and breaklines, kept where either surface exists
        /// (and inside the boundary polygon when one is given).
        /// </summary>
        public static void Merge(MergeType type, Model3D initial, Model3D measured, Model3D merged, Point3D[] boundary)
        {
            List<Point3D> points = new List<Point3D>(measured.vertices);
            List<int[]> constraints = new List<int[]>(measured.breaklines);
            foreach (List<int> ring in Tin.OutlineRings(measured.triangles))
            {
                for (int i = 0; i < ring.Count; i++)
                {
                    constraints.Add(new[] { ring[i], ring[(i + 1) % ring.Count] });
                }
            }
            foreach (Point3D p in initial.vertices)
            {
                if (double.IsNaN(measured.ElevationAt(p.X, p.Y)))
                {
                    points.Add(p);
                }
            }
            Polygon clip = boundary == null ? null : Tin.ToPolygon(boundary);
            List<int[]> built = Tin.Triangulate(points, constraints, false);
            List<int[]> kept = new List<int[]>();
            foreach (int[] t in built)
            {
                double cx = (points[t[0]].X + points[t[1]].X + points[t[2]].X) / 3.0;
                double cy = (points[t[0]].Y + points[t[1]].Y + points[t[2]].Y) / 3.0;
                bool covered = !double.IsNaN(measured.ElevationAt(cx, cy)) || !double.IsNaN(initial.ElevationAt(cx, cy));
                if (covered && (clip == null || clip.Covers(new NetTopologySuite.Geometries.Point(cx, cy))))
                {
                    kept.Add(t);
                }
            }
            merged.SetTriangulation(points, kept, constraints);
        }

        public static string GetUniqueName(string name, Model3D surface, WorldView worldView)
        {
            HashSet<string> taken = new HashSet<string>();
            foreach (object member in worldView)
            {
                Model3D other = member as Model3D;
                if (other != null && other != surface && other.Name != null)
                {
                    taken.Add(other.Name);
                }
            }
            string unique = name;
            for (int i = 2; taken.Contains(unique); i++)
            {
                unique = name + " (" + i + ")";
            }
            return unique;
        }

        private void SetFromTriangles(List<Point3D[]> newTriangles)
        {
            Dictionary<(double, double), int> ids = new Dictionary<(double, double), int>();
            List<Point3D> newVertices = new List<Point3D>();
            List<int[]> corners = new List<int[]>();
            foreach (Point3D[] t in newTriangles)
            {
                if (Math.Abs(Tin.PlanArea2(t[0], t[1], t[2])) <= 0.0)
                {
                    continue;
                }
                int[] ids3 = new int[3];
                for (int i = 0; i < 3; i++)
                {
                    if (!ids.TryGetValue((t[i].X, t[i].Y), out ids3[i]))
                    {
                        ids3[i] = newVertices.Count;
                        ids.Add((t[i].X, t[i].Y), ids3[i]);
                        newVertices.Add(t[i]);
                    }
                }
                corners.Add(Tin.PlanArea2(t[0], t[1], t[2]) > 0 ? ids3 : new[] { ids3[0], ids3[2], ids3[1] });
            }
            SetTriangulation(newVertices, corners, null);
        }

        private IList<int> TrianglesNear(Envelope envelope)
        {
            if (triangleIndex == null)
            {
                triangleIndex = new NetTopologySuite.Index.Strtree.STRtree<int>();
                for (int i = 0; i < triangles.Count; i++)
                {
                    Envelope triangleEnvelope = new Envelope();
                    foreach (int v in triangles[i])
                    {
                        triangleEnvelope.ExpandToInclude(vertices[v].X, vertices[v].Y);
                    }
                    triangleEnvelope.ExpandBy(Tin.Tolerance);
                    triangleIndex.Insert(triangleEnvelope, i);
                }
                triangleIndex.Build();
            }
            return triangleIndex.Query(envelope);
        }

        private Dictionary<long, int[]> EdgeOwners()
        {
            if (edgeOwners == null)
            {
                Dictionary<long, List<int>> owners = new Dictionary<long, List<int>>();
                for (int i = 0; i < triangles.Count; i++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        long key = EdgeKey(triangles[i][c], triangles[i][(c + 1) % 3]);
                        List<int> list;
                        if (!owners.TryGetValue(key, out list))
                        {
                            owners.Add(key, list = new List<int>());
                        }
                        list.Add(i);
                    }
                }
                edgeOwners = owners.ToDictionary(o => o.Key, o => o.Value.ToArray());
            }
            return edgeOwners;
        }

        private static long EdgeKey(int a, int b)
        {
            return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        }
    }

    /// <summary>Collects vertices and breaklines for a surface and hands them to it on Commit.</summary>
    public class GemBatchBuilder
    {
        private readonly Model3D model;
        private readonly List<Point3D> pending = new List<Point3D>();
        private readonly List<int[]> pendingBreaklines = new List<int[]>();
        private bool construct;

        internal GemBatchBuilder(Model3D model)
        {
            this.model = model;
        }

        /// <summary>Adds a vertex and gives its id in the surface.</summary>
        public int AddVertex(ref Point3D point)
        {
            pending.Add(point);
            return model.NumberOfVertices + pending.Count - 1;
        }

        public bool AddBreakline(int type, int vertex1, int vertex2)
        {
            int count = model.NumberOfVertices + pending.Count;
            if (vertex1 < 0 || vertex2 < 0 || vertex1 >= count || vertex2 >= count || vertex1 == vertex2)
            {
                return false;
            }
            pendingBreaklines.Add(new[] { vertex1, vertex2 });
            return true;
        }

        /// <summary>Asks Commit to triangulate the surface.</summary>
        public void Construction()
        {
            construct = true;
        }

        /// <summary>Hands the vertices and breaklines to the surface (and triangulates it after Construction); false when nothing was added.</summary>
        public bool Commit()
        {
            if (pending.Count == 0 && pendingBreaklines.Count == 0)
            {
                return false;
            }
            model.Append(pending, pendingBreaklines);
            pending.Clear();
            pendingBreaklines.Clear();
            if (construct)
            {
                model.ConstructSurface();
            }
            return true;
        }
    }

    /// <summary>Holds the statistics type of a surface (Gem.Statistics).</summary>
    public static class Gem
    {
        public class Statistics
        {
            public Statistics(double areaPlan, double areaSurface)
            {
                AreaPlan = areaPlan;
                AreaSurface = areaSurface;
            }

            public double AreaPlan { get; }

            public double AreaSurface { get; }
        }
    }

    public static class DtmVolumes
    {
        public enum Method
        {
            AgainstFlatModel = 1,
            AgainstElevation = 2,
            method3 = 3,
        }

        public enum Summary
        {
            none = 0,
            Total = 1,
        }

        public class Settings
        {
            public Method method;
            public Summary summary;
            public double zDatum;
            public int zIndex;
            public double zIncrement;
            public double verticalAdjustment;
            public Point3D[] boundary;
        }

        public class Results
        {
            public Results(double[] volumesCut, double[] volumesFill)
            {
                this.volumesCut = volumesCut;
                this.volumesFill = volumesFill;
            }

            public double[] volumesCut;
            public double[] volumesFill;
        }
    }

    public interface IModel3DCompSettings
    {
        double HorzProximityTolerance { get; }

        double VertProximityTolerance { get; }
    }

    public class Model3DCompSettings : IModel3DCompSettings
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Project, Model3DCompSettings> settings =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Project, Model3DCompSettings>();

        public double HorzProximityTolerance { get; set; } = 0.001;

        public double VertProximityTolerance { get; set; } = 0.001;

        public static IModel3DCompSettings ProvideSettingsObject(Project project)
        {
            return settings.GetValue(project, p => new Model3DCompSettings());
        }
    }

    internal static class Tin
    {
        internal const double Tolerance = 1e-9;

        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>Delaunay triangles (vertex ids, counter-clockwise) of the vertices, conforming to the breaklines.</summary>
        internal static List<int[]> Triangulate(List<Point3D> points, List<int[]> constraints, bool clipToBoundaryRing = true)
        {
            Dictionary<(double, double), int> ids = new Dictionary<(double, double), int>();
            List<Coordinate> sites = new List<Coordinate>();
            for (int i = 0; i < points.Count; i++)
            {
                Point3D p = points[i];
                if (double.IsNaN(p.X) || double.IsNaN(p.Y) || ids.ContainsKey((p.X, p.Y)))
                {
                    continue;
                }
                ids.Add((p.X, p.Y), i);
                sites.Add(new Coordinate(p.X, p.Y));
            }
            List<int[]> result = new List<int[]>();
            if (sites.Count < 3)
            {
                return result;
            }
            List<int[]> validConstraints = constraints.Where(c => c[0] != c[1] && ids.ContainsKey((points[c[0]].X, points[c[0]].Y))
                && ids.ContainsKey((points[c[1]].X, points[c[1]].Y))).ToList();
            GeometryCollection triangles;
            if (validConstraints.Count == 0)
            {
                DelaunayTriangulationBuilder builder = new DelaunayTriangulationBuilder();
                builder.SetSites(sites);
                triangles = builder.GetTriangles(Factory);
            }
            else
            {
                ConformingDelaunayTriangulationBuilder builder = new ConformingDelaunayTriangulationBuilder();
                builder.SetSites(Factory.CreateMultiPointFromCoords(sites.ToArray()));
                builder.Constraints = Factory.CreateMultiLineString(validConstraints.Select(c => Factory.CreateLineString(new[]
                {
                    new Coordinate(points[c[0]].X, points[c[0]].Y), new Coordinate(points[c[1]].X, points[c[1]].Y),
                })).ToArray());
                triangles = builder.GetTriangles(Factory);
            }
            foreach (NtsGeometry triangle in triangles.Geometries)
            {
                Coordinate[] ring = ((Polygon)triangle).ExteriorRing.Coordinates;
                int[] corners = new int[3];
                for (int c = 0; c < 3; c++)
                {
                    int id;
                    if (!ids.TryGetValue((ring[c].X, ring[c].Y), out id))
                    {
                        id = points.Count;
                        points.Add(new Point3D(ring[c].X, ring[c].Y, ConstraintHeight(points, validConstraints, ring[c].X, ring[c].Y)));
                        ids.Add((ring[c].X, ring[c].Y), id);
                    }
                    corners[c] = id;
                }
                double area2 = PlanArea2(points[corners[0]], points[corners[1]], points[corners[2]]);
                if (area2 == 0.0)
                {
                    continue;
                }
                result.Add(area2 > 0 ? corners : new[] { corners[0], corners[2], corners[1] });
            }
            if (clipToBoundaryRing && validConstraints.Count > 0)
            {
                result = ClipToEnclosingRings(points, validConstraints, result);
            }
            return result;
        }

        /// <summary>Drops the triangles outside every closed breakline ring that encloses all the vertices.</summary>
        private static List<int[]> ClipToEnclosingRings(List<Point3D> points, List<int[]> constraints, List<int[]> triangles)
        {
            Polygonizer polygonizer = new Polygonizer();
            foreach (int[] c in constraints)
            {
                polygonizer.Add(Factory.CreateLineString(new[]
                {
                    new Coordinate(points[c[0]].X, points[c[0]].Y), new Coordinate(points[c[1]].X, points[c[1]].Y),
                }));
            }
            HashSet<int> used = new HashSet<int>(triangles.SelectMany(t => t));
            MultiPoint all = Factory.CreateMultiPointFromCoords(used.Select(i => new Coordinate(points[i].X, points[i].Y)).ToArray());
            List<Polygon> boundaries = polygonizer.GetPolygons().Cast<Polygon>()
                .Select(p => Factory.CreatePolygon((LinearRing)p.ExteriorRing.Copy()))
                .Where(shell => shell.Buffer(1e-7).Covers(all)).ToList();
            if (boundaries.Count == 0)
            {
                return triangles;
            }
            return triangles.Where(t =>
            {
                NetTopologySuite.Geometries.Point centroid = Factory.CreatePoint(new Coordinate(
                    (points[t[0]].X + points[t[1]].X + points[t[2]].X) / 3.0, (points[t[0]].Y + points[t[1]].Y + points[t[2]].Y) / 3.0));
                return boundaries.All(b => b.Covers(centroid));
            }).ToList();
        }

        /// <summary>Height of a point that the triangulation added on a breakline, interpolated along that breakline.</summary>
        private static double ConstraintHeight(List<Point3D> points, List<int[]> constraints, double x, double y)
        {
            double best = double.MaxValue;
            double z = double.NaN;
            foreach (int[] c in constraints)
            {
                Point3D a = points[c[0]];
                Point3D b = points[c[1]];
                double dx = b.X - a.X;
                double dy = b.Y - a.Y;
                double length2 = dx * dx + dy * dy;
                double t = length2 == 0.0 ? 0.0 : Math.Max(0.0, Math.Min(1.0, ((x - a.X) * dx + (y - a.Y) * dy) / length2));
                double ex = a.X + t * dx - x;
                double ey = a.Y + t * dy - y;
                double d = ex * ex + ey * ey;
                if (d < best)
                {
                    best = d;
                    z = a.Z + t * (b.Z - a.Z);
                }
            }
            return z;
        }

        internal static double PlanArea2(Point3D a, Point3D b, Point3D c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
        }

        internal static double SurfaceArea(Point3D a, Point3D b, Point3D c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            double nx = uy * vz - uz * vy;
            double ny = uz * vx - ux * vz;
            double nz = ux * vy - uy * vx;
            return Math.Sqrt(nx * nx + ny * ny + nz * nz) / 2.0;
        }

        internal static double Distance2D(Point3D a, Point3D b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        internal static double RingArea(List<Point3D> ring)
        {
            double area2 = 0.0;
            for (int i = 0; i < ring.Count; i++)
            {
                Point3D a = ring[i];
                Point3D b = ring[(i + 1) % ring.Count];
                area2 += a.X * b.Y - b.X * a.Y;
            }
            return area2 / 2.0;
        }

        /// <summary>Height at (x, y) on the plane of a triangle.</summary>
        internal static double PlaneZ(Point3D[] t, double x, double y)
        {
            double area2 = PlanArea2(t[0], t[1], t[2]);
            Point3D p = new Point3D(x, y, 0.0);
            double w0 = PlanArea2(p, t[1], t[2]) / area2;
            double w1 = PlanArea2(t[0], p, t[2]) / area2;
            double w2 = 1.0 - w0 - w1;
            return w0 * t[0].Z + w1 * t[1].Z + w2 * t[2].Z;
        }

        internal static bool InterpolateInTriangle(Point3D a, Point3D b, Point3D c, double x, double y, out double z)
        {
            z = double.NaN;
            double area2 = PlanArea2(a, b, c);
            if (area2 == 0.0)
            {
                return false;
            }
            Point3D p = new Point3D(x, y, 0.0);
            double w0 = PlanArea2(p, b, c) / area2;
            double w1 = PlanArea2(a, p, c) / area2;
            double w2 = 1.0 - w0 - w1;
            const double eps = 1e-9;
            if (w0 < -eps || w1 < -eps || w2 < -eps)
            {
                return false;
            }
            z = w0 * a.Z + w1 * b.Z + w2 * c.Z;
            return true;
        }

        /// <summary>Whether segment a-b crosses segment p-q in plan, giving the parameter along a-b.</summary>
        internal static bool SegmentCrossing(Point3D a, Point3D b, Point3D p, Point3D q, out double t)
        {
            t = double.NaN;
            double rx = b.X - a.X, ry = b.Y - a.Y;
            double sx = q.X - p.X, sy = q.Y - p.Y;
            double denominator = rx * sy - ry * sx;
            if (denominator == 0.0)
            {
                return false;
            }
            double u = ((p.X - a.X) * ry - (p.Y - a.Y) * rx) / denominator;
            t = ((p.X - a.X) * sy - (p.Y - a.Y) * sx) / denominator;
            return t >= 0.0 && t <= 1.0 && u >= 0.0 && u <= 1.0;
        }

        /// <summary>The outline rings (vertex ids) of a set of triangles: chains of the edges that only one triangle has.</summary>
        internal static List<List<int>> OutlineRings(List<int[]> triangles)
        {
            HashSet<(int, int)> directed = new HashSet<(int, int)>();
            foreach (int[] t in triangles)
            {
                for (int c = 0; c < 3; c++)
                {
                    directed.Add((t[c], t[(c + 1) % 3]));
                }
            }
            Dictionary<int, List<int>> next = new Dictionary<int, List<int>>();
            foreach ((int a, int b) in directed)
            {
                if (directed.Contains((b, a)))
                {
                    continue;
                }
                List<int> list;
                if (!next.TryGetValue(a, out list))
                {
                    next.Add(a, list = new List<int>());
                }
                list.Add(b);
            }
            List<List<int>> rings = new List<List<int>>();
            while (next.Count > 0)
            {
                int start = next.Keys.First();
                List<int> ring = new List<int>();
                int current = start;
                while (next.ContainsKey(current))
                {
                    ring.Add(current);
                    List<int> outgoing = next[current];
                    int following = outgoing[outgoing.Count - 1];
                    outgoing.RemoveAt(outgoing.Count - 1);
                    if (outgoing.Count == 0)
                    {
                        next.Remove(current);
                    }
                    current = following;
                    if (current == start)
                    {
                        break;
                    }
                }
                if (ring.Count >= 3)
                {
                    rings.Add(ring);
                }
            }
            return rings;
        }

        internal static Polygon ToPolygon(Point3D[] ring)
        {
            List<Coordinate> coordinates = ring.Select(p => new Coordinate(p.X, p.Y)).ToList();
            if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
            {
                coordinates.Add(coordinates[0].Copy());
            }
            return Factory.CreatePolygon(coordinates.ToArray());
        }

        /// <summary>The parts of a convex polygon with heights that lie inside the clip polygon, with heights kept on their plane.</summary>
        internal static List<Point3D[]> ClipToPolygon(Point3D[] piece, Polygon clip)
        {
            List<Point3D[]> parts = new List<Point3D[]>();
            Point3D[] plane = { piece[0], piece[1], piece[2] };
            NtsGeometry inside = ToPolygon(piece).Intersection(clip);
            for (int i = 0; i < inside.NumGeometries; i++)
            {
                Polygon part = inside.GetGeometryN(i) as Polygon;
                if (part == null || part.Area <= 0.0)
                {
                    continue;
                }
                NtsGeometry triangles = NetTopologySuite.Triangulate.Polygon.ConstrainedDelaunayTriangulator.Triangulate(part);
                for (int j = 0; j < triangles.NumGeometries; j++)
                {
                    Coordinate[] ring = ((Polygon)triangles.GetGeometryN(j)).ExteriorRing.Coordinates;
                    parts.Add(ring.Take(3).Select(c => new Point3D(c.X, c.Y, PlaneZ(plane, c.X, c.Y))).ToArray());
                }
            }
            return parts;
        }

        /// <summary>The part of convex polygon <paramref name="subject"/> inside convex polygon <paramref name="clip"/> (plan only; Z from the subject edges).</summary>
        internal static List<Point3D> ClipConvex(Point3D[] subject, Point3D[] clip)
        {
            List<Point3D> output = new List<Point3D>(subject);
            bool counterClockwise = PlanArea2(clip[0], clip[1], clip[2]) > 0;
            for (int i = 0; i < clip.Length && output.Count > 0; i++)
            {
                Point3D a = clip[i];
                Point3D b = clip[(i + 1) % clip.Length];
                Func<Point3D, double> side = p => (counterClockwise ? 1.0 : -1.0) * PlanArea2(a, b, p);
                output = ClipHalfPlane(output, side);
            }
            return output;
        }

        /// <summary>The part of the piece where Z is above zero (<paramref name="above"/>) or below it.</summary>
        internal static List<Point3D> ClipByHeight(Point3D[] piece, bool above)
        {
            return ClipHalfPlane(piece.ToList(), p => above ? p.Z : -p.Z);
        }

        private static List<Point3D> ClipHalfPlane(List<Point3D> polygon, Func<Point3D, double> value)
        {
            List<Point3D> output = new List<Point3D>();
            for (int j = 0; j < polygon.Count; j++)
            {
                Point3D p = polygon[j];
                Point3D q = polygon[(j + 1) % polygon.Count];
                double vp = value(p);
                double vq = value(q);
                if (vp >= 0)
                {
                    output.Add(p);
                }
                if ((vp > 0 && vq < 0) || (vp < 0 && vq > 0))
                {
                    double t = vp / (vp - vq);
                    output.Add(new Point3D(p.X + t * (q.X - p.X), p.Y + t * (q.Y - p.Y), p.Z + t * (q.Z - p.Z)));
                }
            }
            return output;
        }

        /// <summary>The volume between the plane Z = 0 and a planar polygon with heights (absolute).</summary>
        internal static double Integrate(List<Point3D> polygon)
        {
            double volume = 0.0;
            for (int i = 1; i + 1 < polygon.Count; i++)
            {
                double area = Math.Abs(PlanArea2(polygon[0], polygon[i], polygon[i + 1])) / 2.0;
                volume += area * (polygon[0].Z + polygon[i].Z + polygon[i + 1].Z) / 3.0;
            }
            return Math.Abs(volume);
        }
    }
}

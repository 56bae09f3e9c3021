/*
 * Runs the geometry command. It first builds a three-node line in memory through a server and
 * prints the line's stations, the point found at a station, the station and offset of a given
 * point, and a copy offset to the right. It then opens the named project through the same server
 * and prints each snap-in that is a surface, a line or a point. Next it opens the same file again
 * as a document, so that its corridor shapes can be loaded and their station equations and
 * template printed. Last, it intersects two fixed planes, then closes and disposes the server.
 */
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;

namespace Example
{
    public static partial class Program
    {
        // The field program builds a line through the server, asks the project's snap-ins, and
        // intersects two planes.
        private static int Geometry(string[] args, TextWriter output)
        {
            // Run already ensures two arguments, so this check only matters when Geometry is
            // called directly; the project path is args[1].
            if (args.Length < 2)
            {
                return Usage(output);
            }
            // The server has to be initialized with the logger before it creates nodes or opens
            // projects, because the logged lines are printed if opening fails.
            VCLServer server = new VCLServer();
            Logger logger = new Logger();
            server.Initialize(logger);

            IVCLPolyseg line = server.CreatePolySeg();
            IVCLNode previous = null;
            // Each node is inserted after the node from the previous pass (null on the first
            // pass), which chains the nodes in the listed order. The legs are 100 long along x and
            // then 50 long along y, 150 in all.
            foreach (double[] xy in new[] { new[] { 0.0, 0.0 }, new[] { 100.0, 0.0 }, new[] { 100.0, 50.0 } })
            {
                IVCLNode node = server.CreateNode(xy[0], xy[1]);
                line.Insert(previous, node);
                previous = node;
            }
            // The length is the last node's station minus the first node's. When stations measure
            // distance along the path, this prints 150 for the three nodes above.
            output.WriteLine("built line: {0} nodes, length {1}", line.NumberOfNodes, Number(line.LastNode.Station - line.FirstNode.Station));
            for (int i = 0; i < line.NumberOfNodes; i++)
            {
                output.WriteLine("  node {0}: {1}, {2} station {3}", i, Number(line[i].Point.X), Number(line[i].Point.Y), Number(line[i].Station));
            }
            IVCLSegment segment;
            double t;
            IVCLPoint3D point;
            IVCLVector3D direction;
            // If stations run from 0 along the path, station 120 lies 20 along the second leg, at
            // 100, 20. The block is skipped when the lookup returns false.
            if (line.FindPointFromStation(120, out segment, out t, out point, out direction))
            {
                output.WriteLine("  station 120: {0}, {1}, direction {2}", Number(point.X), Number(point.Y), Number(direction.Angle));
            }
            double station;
            double distance;
            VCLSide side;
            // The point 50, 10 is 10 away from the first leg, opposite station 50 when stations
            // start at 0. The side is printed as the enum value the call returns.
            if (line.FindPointFromPoint(line.CreatePoint(50, 10, 0), out segment, out t, out point, out station, out direction, out distance, out side))
            {
                output.WriteLine("  point 50,10: station {0}, offset {1} {2}", Number(station), Number(distance), side);
            }
            IVCLPolyseg offset;
            // A new polyline 5 to the right is returned through out; nothing is printed when the
            // call fails.
            if (line.Offset(VCLSide.VCLSide_Right, 5, out offset))
            {
                output.WriteLine("  offset 5 right: {0}", string.Join("; ", Enumerable.Range(0, offset.NumberOfNodes).Select(i => Number(offset[i].Point.X) + ", " + Number(offset[i].Point.Y))));
            }

            // The project is opened by path through the same server that built the line above.
            IVCLProject project = server.Open(args[1], false);
            if (project == null)
            {
                output.WriteLine("cannot open {0}", args[1]);
                // The library's log explains why the open failed, so it is printed before the
                // server is disposed.
                logger.Lines.ForEach(output.WriteLine);
                server.Dispose();
                return 1;
            }
            // The result starts at 0 and is only ever raised to 1 by a surface without a
            // cross-section. It is never reset, so one such surface makes the whole command return
            // 1.
            int result = 0;
            foreach (IVCLSnapIn snapIn in project.SnapIns)
            {
                // Each snap-in is tried as a surface, then a line, then a point, and only the
                // first match is printed; other snap-in kinds are skipped.
                IVCLModel3D surface = snapIn as IVCLModel3D;
                IVCLPolyseg polyseg = snapIn as IVCLPolyseg;
                IVCLPoint cadPoint = snapIn as IVCLPoint;
                if (surface != null)
                {
                    NLExtents extents = surface.Extents;
                    output.WriteLine("surface {0}: {1} vertices, {2} triangles, elevations {3} to {4}, extents {5},{6} to {7},{8}", surface.Name, surface.NumberOfVertices, surface.NumberOfTriangles,
                        Number(surface.MinElevation), Number(surface.MaxElevation), Number(extents.Left), Number(extents.Bottom), Number(extents.Right), Number(extents.Top));
                    IVCLPoint3D picked;
                    // The surface is picked at 5, 2.5, and the elevation is printed only when the
                    // pick succeeds.
                    if (surface.PickSurface(surface.CreatePoint(5, 2.5, 0), out picked))
                    {
                        output.WriteLine("  elevation at 5,2.5: {0}", Number(picked.Z));
                    }
                    // The section runs along y = 5 from x = 0 to x = 10. A null result means the
                    // line does not cross the surface.
                    IVCLPolyseg section = surface.ComputeCrossSection(surface.CreatePoint(0, 5, 0), surface.CreatePoint(10, 5, 0));
                    result = section == null ? 1 : result;
                    output.WriteLine("  section 0,5 to 10,5: {0}", section == null ? "the line has no section on this surface"
                        : string.Join("; ", Enumerable.Range(0, section.NumberOfNodes).Select(i => Number(section[i].Point.X) + ", " + Number(section[i].Point.Y) + ", " + Number(section[i].Point.Z))));
                    int vertex;
                    IVCLPoint3D corner;
                    // This reads corner 0 of triangle 0, giving the vertex index and its position.
                    surface.GetTriangleVertex(0, 0, out vertex, out corner);
                    output.WriteLine("  triangle 0, corner 0: vertex {0} at {1}, {2}, {3}", vertex, Number(corner.X), Number(corner.Y), Number(corner.Z));
                }
                else if (polyseg != null)
                {
                    output.WriteLine("line: {0} nodes, stations {1} to {2}", polyseg.NumberOfNodes, Number(polyseg.FirstNode.Station), Number(polyseg.LastNode.Station));
                }
                else if (cadPoint != null)
                {
                    output.WriteLine("point {0}: {1}, {2}, {3}", cadPoint.PointID, Number(cadPoint.Position.X), Number(cadPoint.Position.Y), Number(cadPoint.Position.Z));
                }
            }

            // The same file is opened a second time, now as a document, because corridor lines
            // come from the shape store and not from the snap-ins.
            VclDocument document = new VclDocument(server);
            document.OpenDocument(args[1], true);
            ShapeStore store = new ShapeStore();
            document.LoadShapeObjects(store, null);
            // Only polylines that are CorridorPolyline instances are used, and each gives access
            // to its corridor.
            foreach (CorridorPolyline corridorLine in store.Polylines.OfType<CorridorPolyline>())
            {
                IVCLCorridor corridor = corridorLine.Corridor;
                // The horizontal alignment is looked up in the hosting project by its serial
                // number, and its station table holds the station equations.
                IVCLProfileView profile = corridor.Site.HostingProject.Lookup(corridor.HorizontalAlignmentSerialNumber);
                IVCLStationEquationTable equations = profile.HorizontalAlignment.StationTable;
                output.WriteLine("corridor {0}: templates at {1} and {2}, {3} station equation(s)", corridor.Name, Number(corridor.FirstTemplate.StationDistance), Number(corridor.LastTemplate.StationDistance), equations.Count);
                for (int i = 0; i < equations.Count; i++)
                {
                    output.WriteLine("  equation {0}: back {1} ahead {2}", i, Number(equations.GetStationEquation(i).Back), Number(equations.GetStationEquation(i).Ahead));
                }
                // Distance 1150 is converted to a station and zone, then converted back, so the
                // output shows whether the round trip gives 1150 again.
                IVCLStation atDistance = equations.DistanceToStation(1150);
                output.WriteLine("  distance 1150 is station {0} in zone {1}, back to distance {2}", Number(atDistance.Value), atDistance.Zone, Number(equations.StationToDistance(atDistance)));
                // The template is manifested at the same distance of 1150, and each of its
                // segments is printed by its two nodes' offsets and elevations.
                IVCLManifestedTemplate template = corridor.ManifestedTemplate(1150);
                output.WriteLine("  template at 1150: centre {0}, {1}, {2}", Number(template.Center.X), Number(template.Center.Y), Number(template.Center.Z));
                foreach (IVCLManifestedTemplateSegment templateSegment in template.Segments)
                {
                    output.WriteLine("    segment offset {0} to {1}, elevation {2} to {3}", Number(templateSegment.Node1.Offset), Number(templateSegment.Node2.Offset), Number(templateSegment.Node1.Elevation), Number(templateSegment.Node2.Elevation));
                }
            }
            document.CloseDocument();

            NLLocation from;
            NLLocation to;
            // The first three points all have z = 2 and the last three all have x = 3, so the
            // planes are z = 2 and x = 3. They meet along the line x = 3, z = 2, which runs
            // parallel to y.
            if (VclDocument.GetPlaneIntersectionLine(new NLLocation(0, 0, 2), new NLLocation(1, 0, 2), new NLLocation(0, 1, 2),
                new NLLocation(3, 0, 0), new NLLocation(3, 1, 0), new NLLocation(3, 0, 1), out from, out to))
            {
                output.WriteLine("planes z=2 and x=3 meet along {0}, {1}, {2} to {3}, {4}, {5}", Number(from.x), Number(from.y), Number(from.z), Number(to.x), Number(to.y), Number(to.z));
            }
            // CloseAll also closes the project opened through the server before the server is
            // disposed.
            server.CloseAll();
            server.Dispose();
            return result;
        }
    }
}

/*
 * Runs volume jobs on points read from plain text files. Volumes dispatches on the job word. Area,
 * stockpile and volume build a surface from the points in a new volume project and report its
 * area, or its cut, fill and total. Surface measures the points against the first surface of an
 * opened project, saves the volume surface and then deletes it. Any other word merges a measured
 * point surface into an initial one, optionally inside a boundary, and saves the result; saved
 * projects are reopened and their surfaces listed.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Core;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Client;

namespace Example
{
    public static partial class Program
    {
        // Jobs 6-8. Point files hold one point a line, "id x y z"; '#' starts a comment.
        // area POINTS | stockpile POINTS FLUFF | volume POINTS ELEVATION FLUFF | surface PROJECT POINTS OFFSET
        // | merge INITIAL MEASURED [BOUNDARY] OUT
        private static int Volumes(string[] args, TextWriter output)
        {
            // Any word other than the first four is treated as a merge. Both surface and merge
            // need at least four arguments.
            switch (args[0])
            {
                case "area":
                case "stockpile":
                case "volume":
                    return VolumeProject(args, output);
                case "surface":
                    return args.Length < 4 ? Usage(output) : VolumeAgainstSurface(args, output);
                default:
                    return args.Length < 4 ? Usage(output) : MergeSurfaces(args, output);
            }
        }

        // The field program builds a surface from measured points in a volume project.
        private static int VolumeProject(string[] args, TextWriter output)
        {
            // The argument count includes the job word: area needs 2 (the points), stockpile 3
            // (plus fluff) and volume 4 (plus elevation and fluff).
            int needed = args[0] == "area" ? 2 : args[0] == "stockpile" ? 3 : 4;
            if (args.Length < needed)
            {
                return Usage(output);
            }
            VCLServer server = new VCLServer();
            Logger logger = new Logger();
            server.Initialize(logger);
            // The points become shape points tied to a fresh document on this server.
            List<IGCPoint> points = ReadPoints(args[1], new VclDocument(server));
            output.WriteLine("points: {0}", points.Count);
            IVCLVolumeProject project = server.AddVolumeProject();
            bool done;
            if (args[0] == "area")
            {
                double area;
                // The surface is named after the point file without its extension, so site.txt
                // gives site.
                done = project.GenerateSurfaceAndComputeSurfaceArea(points, Path.GetFileNameWithoutExtension(args[1]), out area);
                output.WriteLine("surface built: {0}, surface area {1}", done, Number(area));
            }
            else
            {
                double total, cut, fill;
                if (args[0] == "stockpile")
                {
                    done = project.GenerateSurfaceAndComputeVolumeAsStockpile(points, ReadNumber(args[2]), out total, out cut, out fill);
                }
                else
                {
                    // For volume, args[2] is the elevation and args[3] the fluff. For stockpile,
                    // args[2] is the fluff.
                    done = project.GenerateSurfaceAndComputeVolumeAgainstElev(ReadNumber(args[2]), points, ReadNumber(args[3]), out total, out cut, out fill);
                }
                output.WriteLine("volume computed: {0}, cut {1}, fill {2}, total {3}", done, Number(cut), Number(fill), Number(total));
            }
            // The project is closed before the server is disposed, and the log is printed after
            // both.
            server.Close(project);
            server.Dispose();
            logger.Lines.ForEach(line => output.WriteLine("log {0}", line));
            return done ? 0 : 1;
        }

        // The field program opens a project and measures the points against one of its surfaces.
        private static int VolumeAgainstSurface(string[] args, TextWriter output)
        {
            VCLServer server = new VCLServer();
            Logger logger = new Logger();
            server.Initialize(logger);
            IVCLProject project = server.Open(args[1], false);
            if (project == null)
            {
                output.WriteLine("cannot open {0}", args[1]);
                logger.Lines.ForEach(line => output.WriteLine("log {0}", line));
                server.Dispose();
                return 1;
            }
            // The first IVCLModel3D among the project's snap-ins serves as the design surface.
            IVCLModel3D design = project.SnapIns.OfType<IVCLModel3D>().FirstOrDefault();
            if (design == null)
            {
                output.WriteLine("{0} has no surface", args[1]);
                server.Dispose();
                return 1;
            }
            List<IGCPoint> points = ReadPoints(args[2], new VclDocument(server));
            output.WriteLine("design surface {0}: {1} triangles; points: {2}", design.Name, design.NumberOfTriangles, points.Count);
            double total, cut, fill;
            // args[3] is parsed with the invariant culture before it is passed.
            bool done = project.ComputeVolumeAgainstSurface(design, ReadNumber(args[3]), points, 0.0, out total, out cut, out fill);
            output.WriteLine("volume computed: {0}, cut {1}, fill {2}, total {3}", done, Number(cut), Number(fill), Number(total));
            double baseArea, perimeter, surfaceArea;
            bool info = project.GetVolumeSurfaceInfo(out baseArea, out perimeter, out surfaceArea);
            output.WriteLine("surface info: {0}, base area {1}, perimeter {2}, surface area {3}", info, Number(baseArea), Number(perimeter), Number(surfaceArea));
            // The volume surface is written to the temp folder, named after the point file:
            // shots.txt gives shots.volume.vcl.
            string saved = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(args[2]) + ".volume.vcl");
            bool wrote = project.SaveVolumeSurface(saved);
            output.WriteLine("saved as {0}: {1}", saved, wrote);
            if (wrote)
            {
                // The saved file is reopened through the core server's project list, and
                // PrintSurfaces closes it again. Its triangles are not listed here.
                PrintSurfaces(Server.TheServer.TheProjects.Open(saved, false), false, output);
            }
            // The delete runs after the save, and the remaining surface count is read after the
            // delete.
            output.WriteLine("surface deleted: {0}; surfaces left: {1}", project.DeleteVolumeSurface(), project.SnapIns.OfType<IVCLModel3D>().Count());
            server.CloseAll();
            server.Dispose();
            logger.Lines.ForEach(line => output.WriteLine("log {0}", line));
            return done ? 0 : 1;
        }

        // The field program merges a measured surface into an initial one, inside a boundary, and saves it.
        private static int MergeSurfaces(string[] args, TextWriter output)
        {
            // A boundary file is taken only with five arguments, as in merge INITIAL MEASURED
            // BOUNDARY OUT. The output file is always the last argument.
            string boundaryFile = args.Length > 4 ? args[3] : null;
            string saved = args[args.Length - 1];
            // VclProjectSetup is constructed before the layers are made, and the instance is not
            // kept.
            new VclProjectSetup();
            VclMergeSurfaceLayers merge = new VclMergeSurfaceLayers();
            // The layers are created before either is fetched. Both are filled and printed before
            // MergeSurfaces, and the save follows the merge.
            merge.CreateLayers();
            VclSurfaceLayer initial = merge.GetInitialSurface();
            PopulateLayer(initial, args[1], null);
            VclSurfaceLayer measured = merge.GetMeasuredSurface();
            // Only the measured layer receives the boundary.
            PopulateLayer(measured, args[2], boundaryFile);
            PrintTriangles("initial", initial.GetTriangles(), output);
            PrintTriangles("measured", measured.GetTriangles(), output);
            merge.MergeSurfaces();
            bool wrote = merge.SaveSurface(saved);
            output.WriteLine("saved as {0}: {1}", saved, wrote);
            if (wrote)
            {
                PrintSurfaces(Server.TheServer.TheProjects.Open(saved, false), true, output);
            }
            return wrote ? 0 : 1;
        }

        private static void PopulateLayer(VclSurfaceLayer layer, string pointFile, string boundaryFile)
        {
            // StartPopulate and FinishPopulate bracket both the boundary and all the vertices.
            layer.StartPopulate();
            if (boundaryFile != null)
            {
                SCS900Polyline boundary = new SCS900Polyline();
                List<NLLocation> nodes = ReadLocations(boundaryFile).Select(p => p.Value).ToList();
                double station = 0.0;
                // Consecutive boundary points become segments. Each segment starts at the station
                // where the previous one ended and adds the length Inverse gives between its ends.
                // The outline closes only if the file repeats its first point at the end, and
                // fewer than two points add no segment.
                for (int i = 1; i < nodes.Count; i++)
                {
                    double length = nodes[i - 1].Inverse(nodes[i]);
                    boundary.AddSegment(new NLLineSegment(nodes[i - 1], nodes[i], false, station, station + length));
                    station += length;
                }
                layer.SetBoundary(boundary);
            }
            foreach (KeyValuePair<string, NLLocation> point in ReadLocations(pointFile))
            {
                // Point ids are dropped; only the coordinates become vertices.
                layer.AddVertex(point.Value.x, point.Value.y, point.Value.z);
            }
            layer.FinishPopulate();
        }

        private static void PrintTriangles(string name, IEnumerable<VclSurfaceTriangle> triangles, TextWriter output)
        {
            // The triangles are materialised once, so the count and the listing use the same
            // triangles.
            List<VclSurfaceTriangle> list = triangles.ToList();
            output.WriteLine("{0}: {1} triangles", name, list.Count);
            foreach (VclSurfaceTriangle triangle in list)
            {
                output.WriteLine("  {0} {1} {2}", Corner(triangle.v1), Corner(triangle.v2), Corner(triangle.v3));
            }
        }

        // What a saved project holds: each surface with its size, and its triangles when asked.
        private static void PrintSurfaces(Project project, bool triangles, TextWriter output)
        {
            // The surfaces are the Model3D members of the project's WorldView container.
            foreach (Model3D surface in ((WorldView)project.GetMemberContainer(MandatoryContainers.WorldView)).OfType<Model3D>())
            {
                output.WriteLine("  surface {0}: {1} vertices, {2} triangles", surface.Name, surface.NumberOfVertices, surface.NumberOfTriangles);
                // With triangles false, only each surface's size line is written.
                for (int i = 0; triangles && i < surface.NumberOfTriangles; i++)
                {
                    string corners = string.Empty;
                    for (byte corner = 0; corner < 3; corner++)
                    {
                        int vertex;
                        Point3D point;
                        // The vertex index is read, but only the corner point is printed.
                        surface.GetTriangleVertex(i, corner, out vertex, out point);
                        corners += " " + Corner(new NLLocation(point.X, point.Y, point.Z));
                    }
                    output.WriteLine("   {0}", corners.Trim());
                }
            }
            // The project is closed here, so the caller hands over a project it opened.
            Server.TheServer.TheProjects.Close(project);
        }

        // The points the field program hands in, as its own shape points.
        private static List<IGCPoint> ReadPoints(string file, VclDocument document)
        {
            // Each point keeps the id from its file line, passed along with the coordinates.
            return ReadLocations(file).Select(p => (IGCPoint)new ShapePoint(document, p.Value.x, p.Value.y, p.Value.z, p.Key, null)).ToList();
        }

        private static List<KeyValuePair<string, NLLocation>> ReadLocations(string file)
        {
            List<KeyValuePair<string, NLLocation>> points = new List<KeyValuePair<string, NLLocation>>();
            foreach (string line in File.ReadAllLines(file))
            {
                // Text from the first '#' onward is dropped before splitting on spaces and tabs,
                // so 'P1 10 20 5 # peg' gives P1 at 10, 20, 5. Lines with fewer than four fields
                // are skipped, including blank and comment-only lines. Extra fields are ignored.
                string[] fields = line.Split('#')[0].Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length >= 4)
                {
                    points.Add(new KeyValuePair<string, NLLocation>(fields[0], new NLLocation(ReadNumber(fields[1]), ReadNumber(fields[2]), ReadNumber(fields[3]))));
                }
            }
            return points;
        }

        private static double ReadNumber(string text)
        {
            // The invariant culture makes the decimal separator always '.', whatever the machine's
            // settings. Text that is not a number throws a FormatException.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Corner(NLLocation location)
        {
            // The coordinates are joined with commas and no spaces, in x, y, z order.
            return Number(location.x) + "," + Number(location.y) + "," + Number(location.z);
        }
    }
}

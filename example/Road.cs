/*
 * Runs the road command on a project opened as a document. The first corridor-line polyline in the
 * shape store becomes the active road alignment, and its station range and station equations are
 * printed. The station argument is parsed as plain station text into a distance, and the
 * cross-section at that distance is printed in detail. With two more arguments, the station and
 * offset of that point are printed as well. The alignment is closed before the document, and the
 * document before the server.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;

namespace Example
{
    public static partial class Program
    {
        // The field program takes the corridor line from the shapes, makes it the active road
        // alignment, and reads a cross-section at a station (given as the alignment's station text) and
        // the station and offset of a point.
        private static int Road(string[] args, TextWriter output)
        {
            // The command takes either a project and a station, or a project, a station, an
            // easting and a northing.
            if (args.Length != 3 && args.Length != 5)
            {
                return Usage(output);
            }
            VCLServer server = new VCLServer();
            Logger logger = new Logger();
            server.Initialize(logger);
            VclDocument document = new VclDocument(server);
            if (!document.OpenDocument(args[1], true))
            {
                output.WriteLine("cannot open {0}", args[1]);
                logger.Lines.ForEach(output.WriteLine);
                server.Dispose();
                return 1;
            }
            ShapeStore store = new ShapeStore();
            document.LoadShapeObjects(store, new UiFactory(output));
            // Only the first corridor line is used. When there is none, null is passed on, and a
            // null alignment below ends the command with 1.
            IGCPolyline line = store.Polylines.FirstOrDefault(p => p.Type == PolylineType.CorridorLine);
            IGCAlignment road = document.SetActiveRoadAlignment(line, true);
            if (road == null)
            {
                output.WriteLine("no road alignment in {0}", args[1]);
                server.Dispose();
                return 1;
            }

            // The same plain station format is used for printing and for parsing, so the station
            // text on the command line must be in the form that format prints.
            object format = StationFormats.Plain;
            output.WriteLine("alignment {0}: {1} to {2}", road.Name, road.ToCustomString(road.StartStationPoint.Station, true, false, format),
                road.ToCustomString(road.EndStationPoint.Station, true, false, format));
            for (int i = 0; i < road.GetNumberOfStationEquations(); i++)
            {
                double back = 0.0, ahead = 0.0;
                road.GetStationEquation(i, ref back, ref ahead);
                output.WriteLine("station equation {0}: back {1} ahead {2}", i + 1, Number(back), Number(ahead));
            }

            // The station text is turned into the alignment's station value, and that value is
            // used for the cross-section and printed as the distance.
            double station = road.FromCustomString(args[2], format);
            output.WriteLine("station {0}: distance {1}", args[2], Number(station));
            // A null section, for example for a station the alignment cannot place, is reported
            // and the command still returns 0.
            IGCXSection section = road.GetXSection(new StationPoint(null, station));
            if (section == null)
            {
                output.WriteLine("no cross-section at station {0}", args[2]);
            }
            else
            {
                PrintSection(road, section, output);
            }

            if (args.Length == 5)
            {
                // args[3] becomes x and args[4] becomes y, matching the E N order in the usage
                // text. They are parsed with the invariant culture, so the decimal point is always
                // ".".
                NLLocation point = new NLLocation(double.Parse(args[3], CultureInfo.InvariantCulture), double.Parse(args[4], CultureInfo.InvariantCulture));
                // The call returns false for points it cannot place beside the alignment; in that
                // case no station or offset is printed.
                if (road.GetStationOffsetOfPoint(point, out StationPoint at, out double offset, false))
                {
                    output.WriteLine("point {0}, {1}: station {2}, offset {3}", Number(point.x), Number(point.y), Station(road, at), Number(offset));
                }
                else
                {
                    output.WriteLine("point {0}, {1}: not beside the alignment", Number(point.x), Number(point.y));
                }
            }

            document.CloseActiveRoadAlignment();
            document.CloseDocument();
            server.CloseAll();
            server.Dispose();
            return 0;
        }

        private static void PrintSection(IGCAlignment road, IGCXSection section, TextWriter output)
        {
            object format = StationFormats.Plain;
            output.WriteLine("cross-section at {0}: centre {1}, section axis {2} rad", road.ToCustomString(section.Station, true, false, format),
                Location(section.StationLoc), Number(section.PlanAzimuth));
            // Each element is printed by its first segment only, together with that segment's
            // slope at 0.0.
            foreach (IGCPolyline element in section.GetPolylines(uint.MaxValue))
            {
                IGCSegment segment = element.GetSegment(0);
                double slope = section.GetSegmentSlope(segment, 0.0, out double splitRight);
                output.WriteLine("  {0} to {1}: slope {2}", Node(section, segment.Point1), Node(section, segment.Point2), Number(slope));
            }
            // For offsets -6.5 and 5.0, the plan location is converted into section coordinates
            // and back to the map, so matching first and last locations show that the two
            // conversions agree.
            foreach (double offset in new[] { -6.5, 5.0 })
            {
                road.GetOffsetLoc(new StationPoint(null, section.Station), offset, out NLLocation loc, out double axis);
                NLLocation back = road.ConvertPlanCoordsToXS(section.Station, loc);
                NLLocation map = road.ConvertXSCoordsToPlan(section.Station, back);
                output.WriteLine("  offset {0}: {1}; on the section {2}, {3}; back on the map {4}", Number(offset), Location(loc), Number(back.x), Number(back.y), Location(map));
            }
            // The graded copy lies 0.3 off the section's plane. Its points are mapped onto the
            // original section's plane, so the offsets and elevations compare directly with the
            // lines above.
            IGCXSection lower = section.CreateGradeOffsetXSection(0.3, ShapeOffsetType.kOffsetFromPlane);
            output.WriteLine("grade offset 0.3 from the plane:");
            foreach (IGCPolyline element in lower.GetPolylines(uint.MaxValue))
            {
                IGCSegment segment = element.GetSegment(0);
                output.WriteLine("  {0} to {1}", Node(section, segment.Point1), Node(section, segment.Point2));
            }
            // First throws when the section has no polylines, and Run then reports the error with
            // exit code 2.
            IGCPolyline first = section.GetPolylines(uint.MaxValue).First();
            IGCSegment raised = section.OffsetXSectionSegment(first.GetSegment(0), 0.3, ShapeOffsetType.DeltaElevation);
            output.WriteLine("first segment 0.3 up: {0} to {1}", Node(section, raised.Point1), Node(section, raised.Point2));

            // The interval is set on the alignment itself before the next and previous station
            // lookups, so it stays in force on the alignment afterwards.
            road.StationInterval = 20.0;
            StationPoint here = new StationPoint(section.StationLoc, section.Station);
            StationPoint next = road.GetNextStation(here, false);
            StationPoint previous = road.GetPreviousStation(here, false);
            output.WriteLine("stations every 20: next {0}, previous {1}", Station(road, next), Station(road, previous));
        }

        /// <summary>A station point as the alignment's station text and its location; "none" for no point.</summary>
        private static string Station(IGCAlignment road, StationPoint point)
        {
            return point == null ? "none" : road.ToCustomString(point.Station, true, false, StationFormats.Plain) + " at " + Location(point.Location);
        }

        /// <summary>A section point as name (offset, elevation) and its map coordinates.</summary>
        private static string Node(IGCXSection section, IGCPoint point)
        {
            // The point's map location is projected onto the section plane, giving the offset as x
            // and the elevation as y.
            section.XSectionPlane.MapPointOntoXSection(point.Location, out NLLocation xs);
            return string.Format("{0} ({1}, {2}) at {3}", point.Name, Number(xs.x), Number(xs.y), Location(point.Location));
        }

        private static string Location(NLLocation loc)
        {
            // The z value is added only for 3D locations, so 2D locations print as "x, y".
            return Number(loc.x) + ", " + Number(loc.y) + (loc.Is3d() ? ", " + Number(loc.z) : string.Empty);
        }
    }
}

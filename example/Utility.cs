/*
 * Opens a project, loads its shape objects and prints every utility shape among them. Nodes are
 * printed with their manhole or junction-box sizes, pipes with invert and run station sampled
 * along their length, and runs walked object by object in both directions. Inspections are printed
 * last, set against the design values of the pipe or node they belong to. Nodes and pipes are
 * indexed by object GUID as they are printed, so the inspection pass can find each inspection's
 * design object. Criteria are evaluated at a plan location and formatted by Design.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;

namespace Example
{
    public static partial class Program
    {
        // The field program opens a project, loads its shapes and reads the utility shapes among them:
        // pipes (invert and run station at points along them), nodes, runs, inspections and the design value of
        // each inspection criterion.
        private static int Utility(string[] args, TextWriter output)
        {
            VCLServer server = new VCLServer();
            Logger logger = new Logger();
            server.Initialize(logger);
            VclDocument document = new VclDocument(server);
            // On failure the logger lines are printed without a prefix and the server is disposed
            // before returning 1.
            if (!document.OpenDocument(args[1], true))
            {
                output.WriteLine("cannot open {0}", args[1]);
                logger.Lines.ForEach(output.WriteLine);
                server.Dispose();
                return 1;
            }
            ShapeStore store = new ShapeStore();
            // The number of loaded shapes is printed, and the UiFactory passed in writes to the
            // same output.
            output.WriteLine("shapes loaded: {0}", document.LoadShapeObjects(store, new UiFactory(output)));
            output.WriteLine("networks: {0}, node types: {1}", document.NumberOfNetworks, string.Join(", ", document.GetNodeTypes()));
            // The index is keyed by ObjectGuid. Pipes are added after nodes, and a repeated GUID
            // keeps the object added last.
            Dictionary<Guid, IGCShapeObject> objects = new Dictionary<Guid, IGCShapeObject>();
            foreach (IGCUtilityNodePoint node in store.Points.OfType<IGCUtilityNodePoint>())
            {
                objects[node.ObjectGuid] = node;
                PrintNode(node, output);
            }
            foreach (IGCUtilityLinePolyline pipe in store.Polylines.OfType<IGCUtilityLinePolyline>())
            {
                objects[pipe.ObjectGuid] = pipe;
                PrintPipe(document, pipe, output);
            }
            foreach (IGCUtilityRunPolyline run in store.Polylines.OfType<IGCUtilityRunPolyline>())
            {
                // Every node in the store is passed, not only those on the run, so each node gets
                // a station, tangent and side against every run.
                PrintRun(run, store.Points.OfType<IGCUtilityNodePoint>(), output);
            }
            // Inspections come last because they look up their design object in objects, which the
            // two loops above fill.
            foreach (IGCInspectionPoint inspection in store.Points.OfType<IGCInspectionPoint>())
            {
                PrintInspection(inspection, objects, output);
            }
            document.CloseDocument();
            server.CloseAll();
            server.Dispose();
            // Lines starting with Info or Debug are dropped. The rest are printed after the server
            // has been disposed.
            logger.Lines.Where(line => !line.StartsWith("Info") && !line.StartsWith("Debug")).ToList().ForEach(line => output.WriteLine("log {0}", line));
            return 0;
        }

        private static void PrintNode(IGCUtilityNodePoint node, TextWriter output)
        {
            // kind stays empty for a plain node. A node implementing both interfaces ends with the
            // junction-box text, because that is assigned second.
            string kind = string.Empty;
            IGCUtilityNodeManhole manhole = node as IGCUtilityNodeManhole;
            if (manhole != null)
            {
                kind = string.Format(", diameter {0}, wall {1}, centre distance {2}, eccentric {3}", Number(manhole.Diameter), Number(manhole.Thickness), Number(manhole.CenterDiatance), manhole.IsEccentric);
            }
            IGCUtilityNodeJunctionBox box = node as IGCUtilityNodeJunctionBox;
            if (box != null)
            {
                kind = string.Format(", box {0} x {1}, wall {2}, centre angle {3}, centre distance {4}", Number(box.Length), Number(box.Width), Number(box.Thickness), Number(box.CenterAngle), Number(box.CenterDiatance));
            }
            output.WriteLine("node {0} {1} ({2}, {3} {4}): {5}, {6}, {7}, invert {8}, rim {9}, orientation {10}, xy tolerance {11}{12}", node.Name, node.NodeType, node.GetType().Name, node.NetworkName, node.NetworkType,
                Number(node.X), Number(node.Y), Number(node.Z), Number(node.InvertElevation), Number(node.RimElevation), Number(node.Orientation), Number(node.XYTolerance), kind);
            // A node's criteria are evaluated at the node's own location.
            PrintCriteria(node.InspectionCollection, node.Location, output);
        }

        private static void PrintPipe(VclDocument document, IGCUtilityLinePolyline pipe, TextWriter output)
        {
            output.WriteLine("pipe {0} {1} ({2} {3}) {4} to {5}: length {6}, slope {7}, slope tolerance {8}, minimum slope {9}, xy tolerance {10}, bell {11}, unit length {12}",
                pipe.Label, pipe.LineType, pipe.NetworkName, pipe.NetworkType, pipe.StartPoint == null ? "-" : pipe.StartPoint.Name, pipe.EndPoint == null ? "-" : pipe.EndPoint.Name,
                Number(pipe.Length), Number(pipe.Slope), Number(pipe.SlopeTolerance), Number(pipe.MinimumSlope), Number(pipe.XYTolerance), pipe.HasBell, Number(pipe.UnitLength));
            // Takes five samples at quarters of the length, i running from 0 to 4. For example, a
            // 40 long pipe is sampled at 0, 10, 20, 30 and 40.
            for (int i = 0; i <= 4; i++)
            {
                NLLocation at = Along(pipe, pipe.Length * i / 4.0);
                output.WriteLine("  at {0}, {1}: invert {2}, run station {3}", Number(at.x), Number(at.y), Number(pipe.Elevation(at)), Number(pipe.Station(at)));
            }
            // The mid-length location is the single place where all of the pipe's criteria are
            // evaluated.
            NLLocation middle = Along(pipe, pipe.Length / 2.0);
            output.WriteLine("  criteria at {0}, {1}:", Number(middle.x), Number(middle.y));
            PrintCriteria(pipe.InspectionCollection, middle, output);
            foreach (string name in new[] { "COVERCHECKS", "NOSUCH" })
            {
                // Each named collection is looked up for this pipe and counted. PrintCriteria then
                // enumerates it a second time.
                IEnumerable<IGCInspectionDesignCriterion> collection = document.GetInpsectionCollection(name, pipe);
                output.WriteLine("  collection {0}: {1} criteria", name, collection.Count());
                PrintCriteria(collection, middle, output);
            }
        }

        private static void PrintRun(IGCUtilityRunPolyline run, IEnumerable<IGCUtilityNodePoint> nodes, TextWriter output)
        {
            output.WriteLine("run {0}: stations {1} to {2}, line types {3}", run.Label, Number(run.StationOrigin), Number(run.EndStation), run.LineTypes);
            // The walk taken before any reversal is kept, and onRun below is built from it.
            List<IGCShapeObject> walk = Walk(run);
            output.WriteLine("  objects: {0}", string.Join(", ", walk.Select(Name)));
            // Reverse is called twice. The run is printed backwards, then left in its loaded
            // direction for the station, tangent and side queries.
            run.Reverse();
            output.WriteLine("  reversed: {0}", string.Join(", ", Walk(run).Select(Name)));
            run.Reverse();
            List<IGCUtilityNodePoint> onRun = walk.OfType<IGCUtilityNodePoint>().ToList();
            foreach (IGCUtilityNodePoint node in nodes)
            {
                // The side of the neighbouring nodes on the run; for a node off the run, of the run's first node.
                int index = onRun.IndexOf(node);
                string sides = string.Empty;
                // For a node off the run, Take(1) yields the run's first node, or nothing when no
                // node lies on the run. For a node on the run, it yields the previous and next
                // nodes, with null at either end. For example, on run A, B, C, node A is compared
                // with B only and node B with both A and C.
                foreach (IGCUtilityNodePoint other in index < 0 ? onRun.Take(1) : new[] { index > 0 ? onRun[index - 1] : null, index + 1 < onRun.Count ? onRun[index + 1] : null })
                {
                    if (other != null)
                    {
                        // The cast to object lets a null side print as '-'.
                        sides += string.Format(", {0} on {1}", other.Name, (object)run.GetSideOffPolyline(node, other.Location) ?? "-");
                    }
                }
                output.WriteLine("  node {0}: station {1}, tangent {2}{3}", node.Name, Number(run.Station(node.Location)), Number(run.GetStationTangentOfNode(node)), sides);
            }
        }

        private static void PrintInspection(IGCInspectionPoint point, Dictionary<Guid, IGCShapeObject> objects, TextWriter output)
        {
            IGCShapeObject design;
            // TryGetValue leaves design null when the GUID matches no indexed node or pipe, and
            // the line then prints '-'.
            objects.TryGetValue(point.DesignGuid, out design);
            output.WriteLine("inspection {0} {1} on {2}: measured {3}, linked {4}, design {5}, auto-saved {6}, at {7}, {8}, {9}", point.GetType().Name, point.Name, design == null ? "-" : Name(design),
                point.IsInspectionMeasured, point.IsLinkedInspection, point.IsInspectionDesign, point.IsInspectionAutoSaved, Number(point.X), Number(point.Y), Number(point.Z));
            IGCUtilityObject utility = design as IGCUtilityObject;
            // Only measured inspections whose design object is a utility object go on to the
            // design comparison.
            if (utility == null || !point.IsInspectionMeasured)
            {
                return;
            }
            // The measured elevation, read as taken at each place on the pipe or node, brought to the design value's place.
            DesignValueSubTypes[] places = design is IGCUtilityLinePolyline
                ? new[] { DesignValueSubTypes.Invert, DesignValueSubTypes.Flowline, DesignValueSubTypes.Crown }
                : new[] { DesignValueSubTypes.DseRim, DesignValueSubTypes.DseInvert };
            foreach (IGCInspectionDesignCriterion criterion in utility.InspectionCollection)
            {
                // Each criterion is evaluated at the inspection's own location. Only
                // elevation-type results are compared.
                DesignValue? value = criterion.ComputePropertyValue(point.Location);
                if (value.HasValue && value.Value.Type == DesignValueTypes.Elevation)
                {
                    output.WriteLine("  {0}: {1}; measured as {2}", criterion.CriteriaQuestion, Design(value),
                        string.Join(", ", places.Select(place => place + " " + Number(criterion.AdjustElevation(value.Value, place, point.Z)))));
                }
            }
        }

        private static void PrintCriteria(IEnumerable<IGCInspectionDesignCriterion> criteria, NLLocation at, TextWriter output)
        {
            foreach (IGCInspectionDesignCriterion criterion in criteria)
            {
                // Each criterion is printed with its Order and question, then its value at the
                // given location, or no design value when it yields none.
                output.WriteLine("  criterion {0} {1}: {2}", criterion.Order, criterion.CriteriaQuestion, Design(criterion.ComputePropertyValue(at)));
            }
        }

        private static List<IGCShapeObject> Walk(IGCUtilityRunPolyline run)
        {
            List<IGCShapeObject> walk = new List<IGCShapeObject>();
            // Follows GetFirstObject and then GetNextObject. The walk stops at a null object, at a
            // false return, or once it holds 100 objects; the cap keeps the loop finite whatever
            // the run reports.
            IGCShapeObject current = run.GetFirstObject();
            while (current != null && walk.Count < 100)
            {
                walk.Add(current);
                if (!run.GetNextObject(current, out current))
                {
                    break;
                }
            }
            return walk;
        }

        /// <summary>The plan location at a distance along a polyline's line segments.</summary>
        private static NLLocation Along(IGCPolyline polyline, double distance)
        {
            IGCSegment segment = null;
            for (int i = 0; i < polyline.SegmentCount; i++)
            {
                segment = polyline.GetSegment(i);
                // The length is measured in plan from X and Y only. Each segment is treated as the
                // straight line from Point1 to Point2.
                double length = Math.Sqrt(Math.Pow(segment.Point2.X - segment.Point1.X, 2) + Math.Pow(segment.Point2.Y - segment.Point1.Y, 2));
                // The distance is reduced by each segment passed until it fits. For example, with
                // segments 3 and 4 long and a distance of 5: 5 exceeds 3, leaving 2, so t = 2/4 =
                // 0.5 on the second segment. On the last segment t can exceed 1, which places the
                // point past that segment's end.
                if (distance <= length || i == polyline.SegmentCount - 1)
                {
                    // A zero-length segment yields its start point.
                    double t = length > 0.0 ? distance / length : 0.0;
                    return new NLLocation(segment.Point1.X + t * (segment.Point2.X - segment.Point1.X), segment.Point1.Y + t * (segment.Point2.Y - segment.Point1.Y));
                }
                distance -= length;
            }
            // Only a polyline with no segments reaches here.
            return null;
        }

        private static string Name(IGCShapeObject shape)
        {
            // Anything that is not an IGCPoint is cast to IGCPolyline for its Label.
            return shape is IGCPoint ? ((IGCPoint)shape).Name : ((IGCPolyline)shape).Label;
        }

        private static string Number(double? value)
        {
            // A null value prints as '-'.
            return value.HasValue ? Number(value.Value) : "-";
        }

        private static string Design(DesignValue? value)
        {
            if (!value.HasValue)
            {
                return "no design value";
            }
            DesignValue design = value.Value;
            string text;
            switch (design.Type)
            {
                case DesignValueTypes.Text:
                    text = "text " + design.Text;
                    break;
                case DesignValueTypes.Unrecognized:
                    text = "unrecognized: " + design.Text;
                    break;
                case DesignValueTypes.Color:
                    text = "color " + design.Color.Name;
                    break;
                case DesignValueTypes.NE:
                    // For NE values, AsDouble holds the northing and Easting holds the easting.
                    text = string.Format("NE N {0} E {1}", Number(design.AsDouble), Number(design.Easting));
                    break;
                default:
                    // The subtype is shown only when it is a defined DesignValueSubTypes member,
                    // followed by the numeric value.
                    text = design.Type + (Enum.IsDefined(typeof(DesignValueSubTypes), design.DesignValueSubType) ? " " + design.DesignValueSubType : string.Empty) + " " + Number(design.AsDouble);
                    break;
            }
            // Tolerance and design location are appended for every value type, text and colour
            // included.
            if (design.Tolerance.HasValue)
            {
                text += " tolerance " + Number(design.Tolerance.Value);
            }
            if (design.DesignLocation != null)
            {
                text += string.Format(" at {0}, {1}", Number(design.DesignLocation.x), Number(design.DesignLocation.y));
            }
            return text;
        }
    }
}

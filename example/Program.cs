/*
 * Dispatches the example's sub-commands and holds the printing helpers they share. Run sets the
 * culture to invariant, picks a command by the first argument, and turns any exception into exit
 * code 2. The commands return 0 on success and 1 on usage errors or failures. The DC-file commands
 * each build a fresh project and then import or read the file, printing the raw data, the
 * coordinate system or the computed points. Shapes opens a project as a document, prints what it
 * hands the shape store and saves a copy. Number, Describe, Coordinate and FeatureCodes turn
 * values into the text that most commands print, so their formats shape the whole output.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.FeatureCoding;
using Brimeto.Vce.Data.Interfaces;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.Settings;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;

namespace Example
{
    /// <summary>
    /// The host's part: creates the stand-in host objects, calls the project's entry classes the way
    /// the office program and the field program do, and prints what comes back. One sub-command a job.
    /// </summary>
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            // Output goes to the console here; Run takes any writer so that the same commands can
            // write elsewhere.
            return Run(args, Console.Out);
        }

        public static int Run(string[] args, TextWriter output)
        {
            // Fixing the culture makes numbers, dates and enum text format the same on every
            // machine. This includes values that reach string.Format without passing through
            // Number, such as floats in Describe.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Every command needs a file or project as args[1]; with fewer arguments the usage
            // text is printed and 1 is returned.
            if (args.Length < 2)
            {
                return Usage(output);
            }
            // Any exception from a command, including casts, parsing and library failures, is
            // caught below and becomes exit code 2 with its type name and message.
            try
            {
                switch (args[0])
                {
                    case "canimport":
                        return CanImport(args[1], output);
                    case "import":
                        return Import(args[1], args.Length > 2 ? args[2] : null, output);
                    case "csd":
                        return Csd(args[1], output);
                    case "compute":
                        return Compute(args[1], args.Length > 2 ? args[2] : null, output);
                    case "shapes":
                        return Shapes(args[1], output);
                    case "traverse":
                        return Traverse(args, output);
                    case "area":
                    // These five commands share one method, which tells them apart by args[0].
                    case "stockpile":
                    case "volume":
                    case "surface":
                    case "merge":
                        return Volumes(args, output);
                    case "road":
                        return Road(args, output);
                    case "utility":
                        return Utility(args, output);
                    case "geometry":
                        return Geometry(args, output);
                    default:
                        return Usage(output);
                }
            }
            catch (Exception e)
            {
                // The type name is printed along with the message because library messages alone
                // may not say what kind of failure it was.
                output.WriteLine("error: {0}: {1}", e.GetType().Name, e.Message);
                return 2;
            }
        }

        /// <summary>
        /// Usage always returns 1, so a wrong or missing command counts as a failure.
        /// </summary>
        private static int Usage(TextWriter output)
        {
            output.WriteLine("usage: dotnet run --project example -- COMMAND ARGS");
            output.WriteLine("  canimport FILE     whether the DC importer takes FILE");
            output.WriteLine("  import FILE [PROJECT]  import a DC file into a new project, print the block, save the project");
            output.WriteLine("  csd FILE           the coordinate system a DC file defines");
            output.WriteLine("  compute FILE [METHOD]  import a DC file and compute the project's points (METHOD: the sideshot calculation method)");
            output.WriteLine("  shapes PROJECT     open a project and print the shapes it hands the shape store");
            output.WriteLine("  traverse FILE [compass|transit] [ANGULAR] [VERTICAL]  adjust the traverse of a DC file");
            output.WriteLine("  area POINTS | stockpile POINTS FLUFF | volume POINTS ELEVATION FLUFF  surface area or volumes of points");
            output.WriteLine("  surface PROJECT POINTS OFFSET  volumes of points against the project's surface");
            output.WriteLine("  merge INITIAL MEASURED [BOUNDARY] OUT  merge two surfaces");
            output.WriteLine("  road PROJECT STATION [E N]  the cross-section of the project's road at a station");
            output.WriteLine("  utility PROJECT    pipe elevations, stations and design values of the project's utilities");
            output.WriteLine("  geometry PROJECT   a built line, the project's snap-ins and a plane intersection");
            return 1;
        }

        // The office program picks the importer for a file, as its import command does.
        private static int CanImport(string file, TextWriter output)
        {
            // A new empty project is used only as the context the importer manager is asked about.
            Project project = new Project();
            IImporter importer = new ImporterManager().SelectImporter(project, file);
            if (importer == null)
            {
                output.WriteLine("{0}: no importer takes this file", file);
                return 1;
            }
            output.WriteLine("{0}: taken by {1}", file, importer.GetType().FullName);
            output.WriteLine("can import: {0}", importer.CanImport(file, project));
            // The cast assumes the selected importer also implements IImporterSupport; if it does
            // not, the cast throws and Run returns 2.
            output.WriteLine("extensions: {0}", string.Join(" ", ((IImporterSupport)importer).FileExtensions()));
            return 0;
        }

        // The office program imports the file into its project through the importer.
        private static int Import(string file, string projectFile, TextWriter output)
        {
            Project project = new Project();
            ImportInformation information = ImportInformation.GetImportInformation(project);
            bool needRecompute;
            // The import runs through the import command with the project's import information,
            // which collects the messages printed below. needRecompute reports whether the project
            // has to be recomputed afterwards.
            IImportedFile imported = new ImportCmd().Import(file, project, information, null, out needRecompute);
            // A null import result casts to null and leads to "nothing imported" and exit code 1.
            // A non-null result of another type throws InvalidCastException instead.
            RawDataBlock block = (RawDataBlock)imported;
            if (block == null)
            {
                output.WriteLine("nothing imported");
            }
            else
            {
                PrintBlock(block, output);
            }
            output.WriteLine("recompute needed: {0}", needRecompute);
            PrintMessages(information, output);
            // A second, separate import through the static InternalImport goes into a fresh
            // project, so its block count is not mixed with the first import.
            Project batchProject = new Project();
            bool geoidUnknown;
            ImportCmd.InternalImport(file, batchProject, out geoidUnknown);
            output.WriteLine("batch import: {0} block(s), geoid unknown {1}", RawDataContainer.ProvideRawDataContainer(batchProject).RawDataBlocks.Count(), geoidUnknown);
            if (projectFile != null)
            {
                // Only the first project is saved. The printed entity count is the number of lines
                // in the saved file.
                Brimeto.Vce.Core.Projects.SaveAs(project, projectFile, false);
                output.WriteLine("saved as {0}: {1} entities", projectFile, File.ReadAllLines(projectFile).Length);
            }
            return block == null ? 1 : 0;
        }

        // The coordinate system that the file defines.
        private static int Csd(string file, TextWriter output)
        {
            // The reader is given a fresh project and null, and is used only to read the
            // coordinate system definition and its calibration pairs.
            FileReader reader = new FileReader(file, new Project(), null);
            CSDefinition csd = reader.ReadCSD();
            output.WriteLine("system: {0}, zone: {1}, sea level reduction: {2}", csd.CoordinateSystem, csd.Zone, csd.ApplySeaLevelReduction);
            if (csd.Projection != null)
            {
                output.WriteLine("projection {0}: {1}", csd.Projection.GetType().Name, Describe(csd.Projection));
            }
            if (csd.Datum != null)
            {
                output.WriteLine("datum {0}: {1}", csd.Datum.GetType().Name, Describe(csd.Datum));
                output.WriteLine("ellipsoid: {0}", Describe(csd.Datum.Ellipsoid));
            }
            // Only the properties declared by SiteCalibration itself are described here, so
            // inherited properties are left out of this line.
            if (csd is SiteCalibration)
            {
                output.WriteLine("site calibration: {0}", Describe(csd, typeof(SiteCalibration)));
            }
            foreach (CalibrationPoint pair in reader.CalibrationPairSource.Observations)
            {
                output.WriteLine("calibration pair: GPS {0}, grid {1}, use {2}", pair.GpsPointId, pair.GridPointId, pair.Use);
            }
            return 0;
        }

        // The office program imports the file, then computes the project (with METHOD, the sideshots' method).
        private static int Compute(string file, string method, TextWriter output)
        {
            Project project = new Project();
            // The method name must match a SideshotCalculationMethod member exactly. An unknown
            // name makes Enum.Parse throw, which gives exit code 2.
            if (method != null)
            {
                ComputationDefaultSettings.ProvideObject(project).SideshotCalculationMethod = (SideshotCalculationMethod)Enum.Parse(typeof(SideshotCalculationMethod), method);
            }
            bool needRecompute;
            // The traverse scale factor is a static setting, so it is set to 1.0 before the import
            // and computation that may use it.
            VclTraverseSettings.ScaleFactor = 1.0;
            // A server is initialized with a logger before the import, as the other server-based
            // commands do before using the library.
            new VCLServer().Initialize(new Logger());
            new ImportCmd().Import(file, project, ImportInformation.GetImportInformation(project), null, out needRecompute);
            CompEngine engine = new CompEngine(project);
            // ComputeProject fills the project's result block, whose events are read below.
            engine.ComputeProject();
            CompResultBlock results = CompResultBlock.ProvideCompResultBlock(project);
            // For each point, every event is scanned for a derivation whose computed point matches
            // the point's serial number. Each point is therefore followed by its own derivations,
            // and the scan costs points times events.
            foreach (Point point in PointCollection.ProvidePointCollection(project))
            {
                output.WriteLine("point {0}: {1}", point.PointID, Coordinate(point.GetPosition(CoordType.GridNEE)));
                foreach (ICompengineEvent derivation in results.Events)
                {
                    PointDerivationEvent pointDerivation = derivation as PointDerivationEvent;
                    if (pointDerivation != null && pointDerivation.ComputedPoint == point.SerialNumber)
                    {
                        output.WriteLine("  {0}", derivation);
                    }
                }
            }
            // Non-derivation events are printed once each after all the points. Derivation events
            // whose point is not in the collection are never printed.
            foreach (ICompengineEvent message in results.Events)
            {
                if (!(message is PointDerivationEvent))
                {
                    output.WriteLine("{0}", message);
                }
            }
            return 0;
        }

        // The field program opens a project as a document and loads its shapes into its store.
        private static int Shapes(string file, TextWriter output)
        {
            VCLServer server = new VCLServer();
            Logger logger = new Logger();
            // The Initialize result is printed rather than checked, and the command goes on either
            // way.
            output.WriteLine("server initialized: {0}", server.Initialize(logger));
            VclDocument document = new VclDocument(server);
            // When the open fails, the logged lines explain why, and the server is disposed before
            // returning 1.
            if (!document.OpenDocument(file, true))
            {
                output.WriteLine("cannot open {0}", file);
                logger.Lines.ForEach(output.WriteLine);
                server.Dispose();
                return 1;
            }
            ShapeStore store = new ShapeStore();
            // The UI factory prints any error message the document shows while loading, so errors
            // appear inline with the output.
            output.WriteLine("shapes loaded: {0}", document.LoadShapeObjects(store, new UiFactory(output)));
            foreach (IGCPoint point in store.Points)
            {
                output.WriteLine("point {0} {1}: {2}, {3}, {4}{5}{6}", point.GetType().Name, point.Name, Number(point.X), Number(point.Y), Number(point.Z), Attributes(point), Display(point));
            }
            foreach (IGCPolyline polyline in store.Polylines)
            {
                output.WriteLine("polyline {0} {1} ({2}): {3} segments,{4}", polyline.GetType().Name, polyline.Label, polyline.Type, polyline.SegmentCount, Display(polyline));
                for (int i = 0; i < polyline.SegmentCount; i++)
                {
                    IGCSegment segment = polyline.GetSegment(i);
                    output.WriteLine("  {0} {1},{2},{3} to {4},{5},{6} stations {7} to {8}", segment.Type, Number(segment.Point1.X), Number(segment.Point1.Y), Number(segment.Point1.Z),
                        Number(segment.Point2.X), Number(segment.Point2.Y), Number(segment.Point2.Z), Number(segment.StartStation), Number(segment.EndStation));
                }
            }
            IVCLProject project = document.Project;
            // The copy goes to the temp folder under the input's file name stem with ".saved.vcl",
            // so a project named site.vcl is saved as site.saved.vcl.
            string saved = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(file) + ".saved.vcl");
            server.SaveAs(project, saved, false);
            output.WriteLine("saved as {0}: {1} entities", saved, File.ReadAllLines(saved).Length);
            document.CloseDocument();
            server.CloseAll();
            server.Dispose();
            // The log is printed last, after the server is disposed, so it includes anything
            // logged while closing.
            logger.Lines.ForEach(line => output.WriteLine("log {0}", line));
            return 0;
        }

        /// <summary>A shape's layer, colour and visibility as the store reads them; a point's colour is its display colour where it has one.</summary>
        private static string Display(IGCShapeObject shape)
        {
            IGCShapeLayer layer = shape.GetLayer();
            IGCPoint point = shape as IGCPoint;
            // A point's display colour takes precedence unless it is empty; other shapes, and
            // points with an empty display colour, use the shape colour.
            System.Drawing.Color color = point != null && !point.DisplayColor.IsEmpty ? point.DisplayColor : shape.GetColor();
            // Masking with 0xFFFFFF drops the alpha byte, so opaque red (ARGB FFFF0000) prints as
            // #FF0000. An empty colour prints as "none".
            return string.Format(" layer {0}, colour {1}, visible {2}", layer == null ? "none" : layer.LayerName(),
                color.IsEmpty ? "none" : "#" + (color.ToArgb() & 0xFFFFFF).ToString("X6"), shape.IsVisible());
        }

        private static string Attributes(IGCShapeObject shape)
        {
            string text = string.Empty;
            // Each public static field of PointAttributes holds a ShapeAttribute key, and the
            // shape is indexed by each key in turn.
            foreach (FieldInfo field in typeof(PointAttributes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                object value = shape[(ShapeAttribute)field.GetValue(null)];
                // Struct values, meaning value types that are neither primitive nor enum, are
                // expanded into {name=value, ...} from their public fields, because their ToString
                // may not show their contents.
                if (value != null && value.GetType().IsValueType && !value.GetType().IsPrimitive && !value.GetType().IsEnum)
                {
                    value = "{" + string.Join(", ", value.GetType().GetFields().Select(f => f.Name + "=" + f.GetValue(value))) + "}";
                }
                // Attributes the shape returns as null are left out entirely.
                if (value != null)
                {
                    text += " " + field.Name + "=" + value;
                }
            }
            // Utility node points also print their node type, invert and rim elevations, and
            // network.
            IGCUtilityNodePoint node = shape as IGCUtilityNodePoint;
            if (node != null)
            {
                text += string.Format(" node {0}, invert {1}, rim {2}, network {3}", node.NodeType, Number(node.InvertElevation), Number(node.RimElevation), node.NetworkName);
            }
            return text;
        }

        private static void PrintBlock(RawDataBlock block, TextWriter output)
        {
            output.WriteLine("job: {0}  file: {1}  created: {2}", block.JobName, Path.GetFileName(block.FileProperties.FullName), block.FileProperties.CreationTimeString);
            // Items are matched by type in this order, and only the first matching branch prints.
            // Items of any other type are skipped without output.
            foreach (RawDataBase item in block)
            {
                if (item is RDCoordinate)
                {
                    RDCoordinate point = (RDCoordinate)item;
                    output.WriteLine("point {0} [{1}]: {2}{3}", point.PointID, point.Status, Coordinate(point.Coordinate), FeatureCodes(point.FeatureCodes));
                }
                else if (item is RDTotalStation)
                {
                    PrintStation((RDTotalStation)item, output);
                }
                else if (item is RDNote)
                {
                    output.WriteLine("note: {0}", string.Join(" / ", ((RDNote)item).Notes));
                }
                else if (item is RDTraverse)
                {
                    RDTraverse traverse = (RDTraverse)item;
                    // The traverse's own plain properties are printed after its station list, and
                    // the result's properties follow only when a result exists.
                    output.WriteLine("traverse {0}: stations {1}; {2}", traverse.Name, string.Join(" ", traverse.StationPointIDs), Describe(traverse));
                    if (traverse.Result != null)
                    {
                        output.WriteLine("  result: {0}", Describe(traverse.Result));
                    }
                }
                else if (item is RDRelatedFile)
                {
                    output.WriteLine("related file: {0} (exists: {1})", ((RDRelatedFile)item).FileProperties.FullName, ((RDRelatedFile)item).FileProperties.Exists);
                }
                else if (item is RDInitialization)
                {
                    RDInitialization initialization = (RDInitialization)item;
                    output.WriteLine("initialization {0}: week {1}, seconds {2}", initialization.PointID, initialization.Time.Week, initialization.Time.Seconds);
                }
            }
        }

        private static void PrintStation(RDTotalStation station, TextWriter output)
        {
            output.WriteLine("station {0}: instrument height {1}, scale {2}, pressure {3} Pa, temperature {4} C, ppm {5}, refraction {6}, curvature {7}, refraction applied {8}",
                station.PointID, Number(station.RawInstrumentHeight), Number(station.ScaleFactor), Number(station.Pressure), Number(station.Temperature),
                Number(station.SlopeDistanceAthmospericPPMCorrection), Number(station.RefractionCoefficient), station.ApplyCurvature, station.ApplyRefraction);
            output.WriteLine("  instrument: {0}", Describe(station.Instrument));
            foreach (RDTSOrientation orientation in station.Orientations)
            {
                // An orientation without backsight observations prints "none"; otherwise only the
                // first backsight's point ID is shown.
                output.WriteLine("  orientation: {0} observations, backsight {1}", orientation.Observations.Count,
                    orientation.BacksightObservations.Count == 0 ? "none" : orientation.BacksightObservations[0].PointID);
            }
            foreach (RDGenericObs observation in station.ObservationsUnsorted)
            {
                // Mean turned angles are tested first, so a mean prints as a mean even if it is
                // also another observation type checked below.
                if (observation is RDMeanTurnedAngle)
                {
                    RDMeanTurnedAngle mean = (RDMeanTurnedAngle)observation;
                    // Each face observation that makes up the mean is listed as pointID#serial.
                    ArrayList serials = new ArrayList();
                    foreach (RDGenericObs face in mean.Observations)
                    {
                        serials.Add(face.PointID + "#" + face.SerialNumber);
                    }
                    output.WriteLine("  mean turned angle {0}: of {1}", mean.PointID, string.Join(", ", serials.ToArray()));
                }
                else if (observation is RDTSObservation)
                {
                    RDTSObservation reading = (RDTSObservation)observation;
                    output.WriteLine("  observation {0} {1}: HA {2} VA {3} SD {4}, target height {5}, prism constant {6}, std dev HA {7} VA {8} SD {9}, {10} {11}{12}",
                        reading.PointID, reading.ObservationType, Number(reading.HzCircleReading), Number(reading.VtCircleReading), Number(reading.EDMDistance),
                        Number(reading.RawTargetHeight), Number(reading.PrismConstant), Number(reading.HzAngleStdDev), Number(reading.VAngleStdDev), Number(reading.DistStdDev),
                        reading.Status, reading.Quality, FeatureCodes(reading.FeatureCodes));
                }
                else if (observation is RDAzimuth)
                {
                    RDAzimuth azimuth = (RDAzimuth)observation;
                    output.WriteLine("  backsight azimuth to {0}: {1} ({2})", azimuth.PointID, Number(azimuth.Azimuth), azimuth.AzimuthType);
                }
            }
        }

        private static void PrintMessages(ImportInformation information, TextWriter output)
        {
            foreach (var message in information.Messages)
            {
                output.WriteLine("message {0}: {1}", message.Type, message.Text);
            }
        }

        private static string Coordinate(ICoordinate coordinate)
        {
            // A null coordinate prints a fixed text instead of throwing.
            if (coordinate == null)
            {
                return "no coordinate";
            }
            string text = coordinate.GetType().Name + " " + coordinate.CoordSystem;
            if (coordinate.HasComponent(CoordComponentType.Horizontal))
            {
                Component horizontal = coordinate.GetComponent(CoordComponentType.Horizontal);
                // Horizontal component index 0 is printed as N and index 1 as E.
                text += string.Format(" N {0} E {1}", Number(horizontal[0]), Number(horizontal[1]));
            }
            if (coordinate.HasComponent(CoordComponentType.Elevation))
            {
                text += string.Format(" Z {0}", Number(coordinate.GetComponent(CoordComponentType.Elevation)[0]));
            }
            return text;
        }

        private static string FeatureCodes(IEnumerable featureCodes)
        {
            string text = string.Empty;
            // Each code adds " code X", and each of its features adds " Name(attr=value ...)".
            foreach (FeatureCode code in featureCodes)
            {
                text += " code " + code.Code;
                foreach (Feature feature in code.Features)
                {
                    text += " " + feature.Name + "(";
                    foreach (Brimeto.Vce.Data.FeatureCoding.Attribute attribute in feature.Attributes)
                    {
                        text += attribute.Name + "=" + attribute.Value + " ";
                    }
                    // Every attribute adds a trailing space, and TrimEnd removes the last one
                    // before the bracket closes. Attributes a=1 and b=2 give "F(a=1 b=2)", and a
                    // feature with no attributes gives "F()".
                    text = text.TrimEnd() + ")";
                }
            }
            return text;
        }

        internal static string Number(double value)
        {
            // NaN prints as "-". Other values are rounded to 6 decimals and printed with the
            // invariant culture, so 1.23456789 prints as 1.234568.
            return double.IsNaN(value) ? "-" : Math.Round(value, 6).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The plain values of an object's public properties, as name=value.
        /// </summary>
        internal static string Describe(object item, Type declaredBy = null)
        {
            ArrayList parts = new ArrayList();
            foreach (PropertyInfo property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexed properties are skipped because they cannot be read without index
                // arguments. With declaredBy set, only properties whose declaring type is exactly
                // that type are kept.
                if (property.GetIndexParameters().Length > 0 || (declaredBy != null && property.DeclaringType != declaredBy))
                {
                    continue;
                }
                Type type = property.PropertyType;
                // Only primitive, enum and string properties are printed, and doubles go through
                // Number; object-valued properties are left out.
                if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                {
                    object value = property.GetValue(item, null);
                    parts.Add(property.Name + "=" + (value is double ? Number((double)value) : value));
                }
            }
            return string.Join(", ", parts.ToArray());
        }
    }
}

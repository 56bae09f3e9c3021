// Stand-in for the office program's core (Brimeto.Vce.Core): component factory, transactions, server and the
// project file (the stand-in's own plain text format). Not the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Brimeto.Vce.Alignment;
using Brimeto.Vce.Alignment.Linestring;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Corridor;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Interfaces.Construction;
using Brimeto.Vce.Interfaces.Utility;
using Brimeto.Vce.Utility;
using CadPoint = Brimeto.Vce.ForeignCad.Point;
using GeomNode = Brimeto.Vce.Geometry.PolySeg.Node.Node;
using CorridorModel = Brimeto.Vce.Corridor.Corridor;
using Brimeto.Vce.Interfaces.Client;

namespace Brimeto.Vce.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ImportAttribute : Attribute
    {
    }

    public static class ComponentFactory
    {
        private static readonly Hashtable factories = CollectFactories();

        public static void AddFactory(Guid guid, Type type)
        {
            factories[guid] = type;
        }

        internal static object Create(Guid guid, uint serialNumber)
        {
            Type type = (Type)factories[guid];
            ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(uint) });
            if (constructor != null)
            {
                return constructor.Invoke(new object[] { serialNumber });
            }
            return Activator.CreateInstance(type);
        }

        private static Hashtable CollectFactories()
        {
            Hashtable table = new Hashtable();
            foreach (Type type in typeof(ComponentFactory).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(RawDataBase).IsAssignableFrom(type))
                {
                    continue;
                }
                GuidAttribute guid = type.GetCustomAttribute<GuidAttribute>(false);
                if (guid != null)
                {
                    table[new Guid(guid.Value)] = type;
                }
            }
            return table;
        }
    }

    public class TransactionCollector
    {
        private readonly List<Action> undoActions = new List<Action>();

        public int MarkMethodBegin()
        {
            return undoActions.Count;
        }

        public void UndoMethod(int mark)
        {
            for (int i = undoActions.Count - 1; i >= mark; i--)
            {
                Action undo = undoActions[i];
                undoActions.RemoveAt(i);
                undo();
            }
        }

        internal void Record(Action undo)
        {
            undoActions.Add(undo);
        }
    }

    public class TransactMethodCall : IDisposable
    {
        private readonly TransactionCollector collector;
        private readonly int mark;
        private bool committed;

        public TransactMethodCall(TransactionCollector collector)
        {
            this.collector = collector;
            mark = collector.MarkMethodBegin();
        }

        public void Commit()
        {
            committed = true;
        }

        public void Dispose()
        {
            if (!committed)
            {
                collector.UndoMethod(mark);
            }
        }
    }
    public enum CommandGranularity
    {
        Command = 0,
        GcCreate = 1,
    }

    /// <summary>Keeps the open undo marks of a project: a begin mark opens a labelled step, an end mark closes it.</summary>
    public class TransactionManager
    {
        private readonly Stack<KeyValuePair<CommandGranularity, string>> openMarks = new Stack<KeyValuePair<CommandGranularity, string>>();

        public int OpenMarks => openMarks.Count;

        public void AddBeginMark(CommandGranularity granularity, string label)
        {
            openMarks.Push(new KeyValuePair<CommandGranularity, string>(granularity, label));
        }

        public void AddEndMark(CommandGranularity granularity)
        {
            if (openMarks.Count == 0 || openMarks.Peek().Key != granularity)
            {
                throw new InvalidOperationException("No open " + granularity + " mark.");
            }
            openMarks.Pop();
        }
    }

    public class Server
    {
        private static readonly Server theServer = new Server();

        private readonly List<string> snapInAssemblies = new List<string>();

        private Server()
        {
        }

        public static Server TheServer => theServer;

        public bool NotInitialized { get; private set; } = true;

        public Projects TheProjects { get; } = new Projects();

        public IEnumerable<string> RegisteredSnapIns => snapInAssemblies;

        /// <summary>Starts the engine: the prism library is the one the engine starts with.</summary>
        public void Initialize()
        {
            Brimeto.Geodetic.Optical.Library.Manager.Reset();
            NotInitialized = false;
        }

        public void RegisterSnapInFromAssembly(string assemblyName)
        {
            if (!snapInAssemblies.Contains(assemblyName))
            {
                snapInAssemblies.Add(assemblyName);
            }
        }

        public void Dispose()
        {
            TheProjects.CloseAll();
            snapInAssemblies.Clear();
            NotInitialized = true;
        }
    }

    /// <summary>
    /// The open projects. The project file is read and written by the two hooks ProjectFileReader and
    /// ProjectFileWriter (the stand-in's plain text format); without them Open and SaveAs throw.
    /// </summary>
    public class Projects : IEnumerable<Project>
    {
        private readonly List<Project> open = new List<Project>();

        public int Count => open.Count;

        public Project Add()
        {
            Project project = new Project();
            open.Add(project);
            return project;
        }

        public Project Open(string fileName, bool exclusiveAccess)
        {
            Project project = ProjectFile.Read(fileName);
            project.FileName = fileName;
            open.Add(project);
            return project;
        }

        public void Close(Project project)
        {
            open.Remove(project);
        }

        public void CloseAll()
        {
            open.Clear();
        }

        public static void SaveAs(Project project, string fileName, bool exclusiveAccess)
        {
            ProjectFile.Write(project, fileName);
            project.FileName = fileName;
        }

        public IEnumerator<Project> GetEnumerator()
        {
            return open.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Thrown when a project file names component types that are not registered.</summary>
    public class UnknownComponentTypesException : Exception
    {
        public UnknownComponentTypesException(IEnumerable<string> missingComponents)
            : base("Unknown component types: " + string.Join(", ", missingComponents))
        {
            MissingComponents = new List<string>(missingComponents);
        }

        public IEnumerable<string> MissingComponents { get; }
    }

    /// <summary>A list of the entities an item holds (such as its inspection criteria).</summary>
    public class EntityContainerAsList : IEnumerable
    {
        private readonly List<object> entities = new List<object>();

        public EntityContainerAsList()
        {
        }

        public EntityContainerAsList(IEnumerable entities)
        {
            foreach (object entity in entities)
            {
                this.entities.Add(entity);
            }
        }

        public int Count => entities.Count;

        public object this[int index] => entities[index];

        public void Add(object entity)
        {
            entities.Add(entity);
        }

        public IEnumerator GetEnumerator()
        {
            return entities.GetEnumerator();
        }
    }

    /// <summary>
    /// The stand-in's own project file: one entity per line, a keyword, then key=value fields
    /// separated by spaces (lists by ';', coordinates by ','; text without spaces). Lines that start
    /// with '#' are comments. Guids are made from the serial numbers.
    /// </summary>
    internal static class ProjectFile
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static Guid GuidOf(uint serialNumber)
        {
            return new Guid((int)serialNumber, 0, 0, new byte[8]);
        }

        public static Project Read(string fileName)
        {
            Project project = new Project();
            WorldView world = (WorldView)project.GetMemberContainer(MandatoryContainers.WorldView);
            LayerCollection layers = (LayerCollection)project.GetMemberContainer(MandatoryContainers.Layers);
            SiteImprovementMaterialCollection materials = TakeoffSettings.ProvideSiteImprovementMaterialCollection(project);
            InspectionCollection inspections = InspectionCollection.ProvideInspectionCollection(project);
            Dictionary<uint, object> items = new Dictionary<uint, object>();
            int lineNumber = 0;
            foreach (string text in File.ReadAllLines(fileName))
            {
                lineNumber++;
                string line = text.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, string> f = new Dictionary<string, string>();
                for (int i = 1; i < tokens.Length; i++)
                {
                    int at = tokens[i].IndexOf('=');
                    if (at <= 0)
                    {
                        throw new FormatException(string.Format("{0}({1}): '{2}' is not key=value", fileName, lineNumber, tokens[i]));
                    }
                    f[tokens[i].Substring(0, at)] = tokens[i].Substring(at + 1);
                }
                uint serial = f.ContainsKey("serial") ? UInt(f["serial"]) : 0;
                switch (tokens[0])
                {
                    case "project":
                        project.SerialNumber = serial;
                        break;
                    case "layer":
                        layers.Add(new Layer(serial, f["name"], Bool(Get(f, "visible", "1")), ColorTranslator.FromHtml(Get(f, "color", "#000000")), (int)Num(Get(f, "weight", "0"))));
                        break;
                    case "point":
                        world.Add(new CadPoint(f["id"], Point(f["x"] + "," + f["y"] + "," + f["z"]), Bool(Get(f, "visible", "1")), ColorTranslator.FromHtml(Get(f, "color", "#000000")), UInt(Get(f, "layer", "0"))), serial);
                        break;
                    case "line":
                        Linestring linestring = new Linestring(Nodes(f["nodes"], Num(Get(f, "start", "0"))));
                        linestring.Name = Get(f, "name", string.Empty);
                        world.Add(linestring, serial);
                        break;
                    case "surface":
                        Model3D surface = new Model3D(serial);
                        surface.Name = Get(f, "name", string.Empty);
                        surface.SetTriangulation(List(f["vertices"]).Select(Point), f.ContainsKey("triangles") ? List(f["triangles"]).Select(Ints) : new int[0][], f.ContainsKey("breaklines") ? List(f["breaklines"]).Select(Ints) : new int[0][]);
                        if (!f.ContainsKey("triangles"))
                        {
                            surface.ConstructSurface();
                        }
                        world.Add(surface, serial);
                        items[serial] = surface;
                        break;
                    case "alignment":
                        PolySeg vertical = new PolySeg();
                        vertical.Add(List(f["profile"]).Select(Point).ToArray());
                        ProfileView profile = new ProfileView(serial, new HorizontalAlignment(Get(f, "name", string.Empty), Nodes(f["nodes"], Num(Get(f, "start", "0")))), vertical);
                        world.Add(profile, serial);
                        items[serial] = profile;
                        break;
                    case "equation":
                        ((ProfileView)items[UInt(f["alignment"])]).HorizontalAlignment.StationTable.Add(Num(f["back"]), Num(f["ahead"]));
                        break;
                    case "corridor":
                        CorridorModel corridor = new CorridorModel(serial, (ProfileView)items[UInt(f["alignment"])]);
                        CorridorSurface corridorSurface = new CorridorSurface(UInt(f["surface"]), UInt(Get(f, "level", "1")));
                        corridorSurface.Name = Get(f, "name", string.Empty);
                        corridor.Site = world;
                        corridor.AddSurface(corridorSurface);
                        world.Add(corridor, serial);
                        items[serial] = corridor;
                        break;
                    case "template":
                        List<TemplateNode> templateNodes = List(f["nodes"]).Select(n => n.Split(',')).Select(n => new TemplateNode(n[0], Num(n[1]), Num(n[2]))).ToList();
                        List<TemplateSegment> templateSegments = List(f["segments"]).Select(Ints).Select(s => new TemplateSegment(s[0], s[1], s.Skip(2).Select(l => (uint)l).ToArray())).ToList();
                        ((CorridorModel)items[UInt(f["corridor"])]).AddTemplate(new TemplateBase(Num(f["distance"]), templateNodes, templateSegments));
                        break;
                    case "network":
                        UtilityNetwork network = new UtilityNetwork(project, GuidOf(serial), f["name"], (UtilityNetworkType)Enum.Parse(typeof(UtilityNetworkType), f["type"]));
                        world.Add(network, serial);
                        items[serial] = network;
                        break;
                    case "material":
                        materials.Add(serial, Material(f));
                        break;
                    case "criteria":
                        InspectionCriteriaCollection criteria = new InspectionCriteriaCollection(GuidOf(serial), f["name"], (InspectionPropertyType)Enum.Parse(typeof(InspectionPropertyType), Get(f, "type", "Custom")));
                        inspections.Add(criteria);
                        items[serial] = criteria;
                        break;
                    case "criterion":
                        InspectionCriteria criterion = new InspectionCriteria(GuidOf(serial), serial, (int)Num(f["order"]), f["question"], Num(f["tolerance"]));
                        if (f.ContainsKey("node"))
                        {
                            criterion.NodeProperty = (UtilityNodeProperty)Enum.Parse(typeof(UtilityNodeProperty), f["node"]);
                        }
                        if (f.ContainsKey("pipe"))
                        {
                            criterion.PipeProperty = (UtilityPipeProperty)Enum.Parse(typeof(UtilityPipeProperty), f["pipe"]);
                        }
                        ((InspectionCriteriaCollection)items[UInt(f["criteria"])]).Add(criterion);
                        break;
                    case "node":
                        UtilityNetwork nodeNetwork = (UtilityNetwork)items[UInt(f["network"])];
                        UtilityNode node = new UtilityNode(nodeNetwork, GuidOf(serial), f["name"], (UtilityNodeType)Enum.Parse(typeof(UtilityNodeType), f["type"]), Point(f["x"] + "," + f["y"] + "," + f["z"]));
                        node.FloorElevation = Num(Get(f, "floor", "NaN"));
                        node.RimElevation = Num(Get(f, "rim", "NaN"));
                        node.Orientation = Num(Get(f, "orientation", "0"));
                        node.MaterialProperties = UInt(Get(f, "material", "0"));
                        node.Layer = UInt(Get(f, "layer", "0"));
                        if (f.ContainsKey("criteria"))
                        {
                            node.InspectionCriteria = (InspectionCriteriaCollection)items[UInt(f["criteria"])];
                        }
                        nodeNetwork.Add(node);
                        items[serial] = node;
                        break;
                    case "run":
                        UtilityNetwork runNetwork = (UtilityNetwork)items[UInt(f["network"])];
                        UtilityRun run = new UtilityRun(runNetwork, GuidOf(serial), f["name"]);
                        run.StartStation = Num(Get(f, "start", "0"));
                        runNetwork.Add(run);
                        items[serial] = run;
                        break;
                    case "pipe":
                        UtilityRun pipeRun = (UtilityRun)items[UInt(f["run"])];
                        UtilityLine pipe = new UtilityLine(pipeRun.UtilityNetwork, GuidOf(serial), f["name"], (UtilityNode)items[UInt(f["from"])], (UtilityNode)items[UInt(f["to"])], Num(f["startinvert"]), Num(f["endinvert"]));
                        pipe.Name = f["name"];
                        pipe.LineType = (UtilityLineType)Enum.Parse(typeof(UtilityLineType), Get(f, "shape", "Circular"));
                        pipe.MaterialProperties = UInt(Get(f, "material", "0"));
                        pipe.Layer = UInt(Get(f, "layer", "0"));
                        pipe.Visible = true;
                        if (f.ContainsKey("criteria"))
                        {
                            pipe.InspectionCriteria = (InspectionCriteriaCollection)items[UInt(f["criteria"])];
                        }
                        pipeRun.Add(pipe);
                        items[serial] = pipe;
                        break;
                    case "inspection":
                        UtilityInspectionGroup group;
                        uint groupSerial = UInt(f["group"]);
                        if (!items.ContainsKey(groupSerial))
                        {
                            items[groupSerial] = new UtilityInspectionGroup(GuidOf(groupSerial));
                            inspections.Add(items[groupSerial]);
                        }
                        group = (UtilityInspectionGroup)items[groupSerial];
                        UtilityInspection inspection = new UtilityInspection(GuidOf(serial), f["name"], group, (IPipingGeometry)items[UInt(f["on"])], Point(f["at"]));
                        inspection.ResultID = GuidOf(UInt(Get(f, "result", f["serial"])));
                        inspection.Description = Get(f, "description", string.Empty);
                        inspection.Notes = Get(f, "notes", string.Empty);
                        inspection.MeasuredRelativePosition = (InspectionMeasuredLocation)Enum.Parse(typeof(InspectionMeasuredLocation), Get(f, "location", "Invert"));
                        if (f.ContainsKey("linked"))
                        {
                            string[] linked = f["linked"].Split(':');
                            inspection.LinkedUtilityInspections.Add(new linkedUtilityInspection(GuidOf(UInt(linked[0])), linked[1], Point(linked[2]), (int)Num(linked[3])));
                        }
                        group.Add(inspection);
                        break;
                    default:
                        throw new FormatException(string.Format("{0}({1}): unknown entity '{2}'", fileName, lineNumber, tokens[0]));
                }
            }
            return project;
        }

        public static void Write(Project project, string fileName)
        {
            List<string> lines = new List<string>();
            lines.Add("project serial=" + project.SerialNumber);
            foreach (Layer layer in (LayerCollection)project.GetMemberContainer(MandatoryContainers.Layers))
            {
                lines.Add(string.Format(Invariant, "layer serial={0} name={1} visible={2} color={3} weight={4}", layer.SerialNumber, layer.Name, layer.Visible ? 1 : 0, ColorTranslator.ToHtml(layer.Color), layer.LineWeight));
            }
            foreach (KeyValuePair<uint, object> material in TakeoffSettings.ProvideSiteImprovementMaterialCollection(project))
            {
                lines.Add("material serial=" + material.Key + " " + MaterialFields(material.Value));
            }
            InspectionCollection inspections = InspectionCollection.ProvideInspectionCollection(project);
            Dictionary<object, uint> serials = new Dictionary<object, uint>();
            foreach (InspectionCriteriaCollection criteria in inspections.OfType<InspectionCriteriaCollection>())
            {
                uint criteriaSerial = Serial(criteria.Guid);
                serials[criteria] = criteriaSerial;
                lines.Add(string.Format("criteria serial={0} name={1} type={2}", criteriaSerial, criteria.Name, criteria.PropertyType));
                foreach (InspectionCriteria criterion in criteria)
                {
                    lines.Add(string.Format(Invariant, "criterion serial={0} criteria={1} order={2} question={3} tolerance={4} node={5} pipe={6}", criterion.SerialNumber, criteriaSerial, criterion.Order, criterion.Question, criterion.Tolerance, criterion.NodeProperty, criterion.PipeProperty));
                }
            }
            WorldView world = (WorldView)project.GetMemberContainer(MandatoryContainers.WorldView);
            foreach (object member in world)
            {
                uint serial = world.SerialNumberOf(member);
                if (member is UtilityNetwork)
                {
                    WriteNetwork((UtilityNetwork)member, serial, lines, serials);
                }
                else if (member is CadPoint)
                {
                    CadPoint point = (CadPoint)member;
                    lines.Add(string.Format(Invariant, "point serial={0} id={1} x={2} y={3} z={4} layer={5} visible={6} color={7}", serial, point.PointID, point.Position.X, point.Position.Y, point.Position.Z, point.Layer, point.Visible ? 1 : 0, ColorTranslator.ToHtml(point.Color)));
                }
                else if (member is CorridorModel)
                {
                    CorridorModel corridor = (CorridorModel)member;
                    CorridorSurface surface = corridor.GetCorridorSurfaces()[0];
                    lines.Add(string.Format("corridor serial={0} name={1} alignment={2} surface={3} level={4}", serial, surface.Name, corridor.HorizontalAlignmentSerialNumber, surface.SerialNumber, surface.ActiveLevelId));
                    foreach (TemplateBase template in corridor.Templates)
                    {
                        lines.Add(string.Format(Invariant, "template corridor={0} distance={1} nodes={2} segments={3}", serial, template.StationDistance,
                            string.Join(";", template.Nodes.Select(n => string.Format(Invariant, "{0},{1},{2}", n.Label, n.Offset, n.Height))),
                            string.Join(";", template.Segments.Select(s => string.Join(",", new[] { s.Node1, s.Node2 }.Concat(s.Levels.Select(l => (int)l)))))));
                    }
                }
                else if (member is ProfileView)
                {
                    ProfileView profile = (ProfileView)member;
                    PolySeg horizontal = profile.HorizontalAlignment.ComputePolySeg();
                    lines.Add(string.Format(Invariant, "alignment serial={0} name={1} start={2} nodes={3} profile={4}", serial, profile.HorizontalAlignment.Name, horizontal.StartStation, Nodes(horizontal), Nodes(profile.VerticalPolySeg)));
                    StationEquationTable equations = profile.HorizontalAlignment.StationTable;
                    for (int i = 0; i < equations.Count; i++)
                    {
                        lines.Add(string.Format(Invariant, "equation alignment={0} back={1} ahead={2}", serial, equations[i].Back, equations[i].Ahead));
                    }
                }
                else if (member is Model3D)
                {
                    Model3D surface = (Model3D)member;
                    string line = string.Format(Invariant, "surface serial={0} name={1} vertices={2}", serial, surface.Name.Replace(' ', '_'), string.Join(";", surface.Vertices.Select(Text)));
                    if (surface.Triangles.Count > 0)
                    {
                        line += " triangles=" + string.Join(";", surface.Triangles.Select(t => string.Join(",", t)));
                    }
                    if (surface.Breaklines.Count > 0)
                    {
                        line += " breaklines=" + string.Join(";", surface.Breaklines.Select(b => string.Join(",", b)));
                    }
                    lines.Add(line);
                }
                else if (member is Linestring)
                {
                    Linestring linestring = (Linestring)member;
                    PolySeg geometry = linestring.ComputePolySeg();
                    lines.Add(string.Format(Invariant, "line serial={0} name={1} start={2} nodes={3}", serial, linestring.Name, geometry.StartStation, Nodes(geometry)));
                }
            }
            foreach (Brimeto.Vce.Coordinates.Point point in Brimeto.Vce.Coordinates.PointCollection.ProvidePointCollection(project))
            {
                Brimeto.Vce.Coordinates.PointPosition position = point.Position;
                if (position != null && !double.IsNaN(position.X) && !double.IsNaN(position.Y))
                {
                    lines.Add(string.Format(Invariant, "point serial={0} id={1} x={2} y={3} z={4}", point.SerialNumber, point.PointID, position.X, position.Y, position.Z));
                }
            }
            File.WriteAllLines(fileName, lines);
        }

        private static void WriteNetwork(UtilityNetwork network, uint serial, List<string> lines, Dictionary<object, uint> serials)
        {
            lines.Add(string.Format("network serial={0} name={1} type={2}", serial, network.Name, network.NetworkType));
            foreach (UtilityNode node in network.Members.OfType<UtilityNode>())
            {
                serials[node] = Serial(node.Guid);
                lines.Add(string.Format(Invariant, "node serial={0} network={1} name={2} type={3} x={4} y={5} z={6} floor={7} rim={8} material={9} layer={10} orientation={12}{11}", serials[node], serial, node.Name, node.NodeType,
                    node.Position.X, node.Position.Y, node.Position.Z, node.FloorElevation, node.RimElevation, node.MaterialProperties, node.Layer, CriteriaField(node.InspectionCriteria, serials), node.Orientation));
            }
            foreach (UtilityRun run in network.Members.OfType<UtilityRun>())
            {
                uint runSerial = Serial(run.Guid);
                lines.Add(string.Format(Invariant, "run serial={0} network={1} name={2} start={3}", runSerial, serial, run.Name, run.StartStation));
                for (int i = 0; i < run.Count; i++)
                {
                    UtilityLine pipe = (UtilityLine)run.At(i);
                    serials[pipe] = Serial(pipe.Guid);
                    lines.Add(string.Format(Invariant, "pipe serial={0} run={1} name={2} from={3} to={4} startinvert={5} endinvert={6} shape={7} material={8} layer={9}{10}", serials[pipe], runSerial, pipe.Name,
                        serials[pipe.StartNode], serials[pipe.EndNode], pipe.StartInvert, pipe.EndInvert, pipe.LineType, pipe.MaterialProperties, pipe.Layer, CriteriaField(pipe.InspectionCriteria, serials)));
                }
            }
            foreach (UtilityInspectionGroup group in InspectionCollection.ProvideInspectionCollection(network.Project).OfType<UtilityInspectionGroup>())
            {
                foreach (UtilityInspection inspection in group.Inspections())
                {
                    if (inspection.InspectionGeometry == null || inspection.InspectionGeometry.UtilityNetwork != network)
                    {
                        continue;
                    }
                    string line = string.Format(Invariant, "inspection serial={0} group={1} on={2} name={3} at={4} result={5} location={6}", Serial(inspection.Guid), Serial(group.Guid), serials[inspection.InspectionGeometry], inspection.Name, Text(inspection.Position), Serial(inspection.ResultID), inspection.MeasuredRelativePosition);
                    if (!string.IsNullOrEmpty(inspection.Description))
                    {
                        line += " description=" + inspection.Description;
                    }
                    if (!string.IsNullOrEmpty(inspection.Notes))
                    {
                        line += " notes=" + inspection.Notes;
                    }
                    foreach (linkedUtilityInspection linked in inspection.LinkedUtilityInspections)
                    {
                        line += string.Format(Invariant, " linked={0}:{1}:{2}:{3}", Serial(linked.Guid), linked.Name, Text(linked.Position), linked.eDataGroup);
                    }
                    lines.Add(line);
                }
            }
        }

        private static string CriteriaField(InspectionCriteriaCollection criteria, Dictionary<object, uint> serials)
        {
            return criteria == null ? string.Empty : " criteria=" + serials[criteria];
        }

        private static object Material(Dictionary<string, string> f)
        {
            switch (f["kind"])
            {
                case "circular":
                    return new CircularPipeSiteI { Diameter = Num(f["diameter"]), Thickness = Num(Get(f, "thickness", "0")), Material = Get(f, "material", string.Empty), HasBell = Bool(Get(f, "bell", "0")), UnitLength = Num(Get(f, "unitlength", "0")) };
                case "rectangular":
                    return new RectangularShape { Width = Num(f["width"]), Height = Num(f["height"]), Thickness = Num(Get(f, "thickness", "0")), Material = Get(f, "material", string.Empty), HasBell = Bool(Get(f, "bell", "0")), UnitLength = Num(Get(f, "unitlength", "0")) };
                case "userdefined":
                    return new UserDefinedUtilityShape { Height = Num(f["height"]), Thickness = Num(Get(f, "thickness", "0")), Material = Get(f, "material", string.Empty), HasBell = Bool(Get(f, "bell", "0")), UnitLength = Num(Get(f, "unitlength", "0")) };
                case "manhole":
                    return new ManholeSiteI { Diameter = Num(f["diameter"]), Thickness = Num(Get(f, "thickness", "0")), CenterDistance = Num(Get(f, "centerdistance", "0")), IsEccentric = Bool(Get(f, "eccentric", "0")) };
                case "headwall":
                    return new HeadwallSiteI();
                case "junctionbox":
                    return new JunctionBox { Length = Num(f["length"]), Width = Num(f["width"]), Thickness = Num(Get(f, "thickness", "0")), CenterAngle = Num(Get(f, "centerangle", "0")), CenterDistance = Num(Get(f, "centerdistance", "0")) };
                default:
                    throw new FormatException("unknown material kind " + f["kind"]);
            }
        }

        private static string MaterialFields(object material)
        {
            if (material is CircularPipeSiteI)
            {
                CircularPipeSiteI pipe = (CircularPipeSiteI)material;
                return string.Format(Invariant, "kind=circular diameter={0} thickness={1} material={2} bell={3} unitlength={4}", pipe.Diameter, pipe.Thickness, pipe.Material, pipe.HasBell ? 1 : 0, pipe.UnitLength);
            }
            if (material is RectangularShape)
            {
                RectangularShape pipe = (RectangularShape)material;
                return string.Format(Invariant, "kind=rectangular width={0} height={1} thickness={2} material={3} bell={4} unitlength={5}", pipe.Width, pipe.Height, pipe.Thickness, pipe.Material, pipe.HasBell ? 1 : 0, pipe.UnitLength);
            }
            if (material is UserDefinedUtilityShape)
            {
                UserDefinedUtilityShape pipe = (UserDefinedUtilityShape)material;
                return string.Format(Invariant, "kind=userdefined height={0} thickness={1} material={2} bell={3} unitlength={4}", pipe.Height, pipe.Thickness, pipe.Material, pipe.HasBell ? 1 : 0, pipe.UnitLength);
            }
            if (material is ManholeSiteI)
            {
                ManholeSiteI manhole = (ManholeSiteI)material;
                return string.Format(Invariant, "kind=manhole diameter={0} thickness={1} centerdistance={2} eccentric={3}", manhole.Diameter, manhole.Thickness, manhole.CenterDistance, manhole.IsEccentric ? 1 : 0);
            }
            if (material is JunctionBox)
            {
                JunctionBox box = (JunctionBox)material;
                return string.Format(Invariant, "kind=junctionbox length={0} width={1} thickness={2} centerangle={3} centerdistance={4}", box.Length, box.Width, box.Thickness, box.CenterAngle, box.CenterDistance);
            }
            return "kind=headwall";
        }

        /// <summary>A polyseg from its nodes: "x,y,z" ends a line, "x,y,z@cx,cy,cz@Left|Right" ends an arc about the centre.</summary>
        private static PolySeg Nodes(string text, double startStation)
        {
            PolySeg polySeg = new PolySeg();
            GeomNode previous = null;
            foreach (string item in List(text))
            {
                string[] parts = item.Split('@');
                GeomNode node = parts.Length == 1 ? (GeomNode)new GeomNode.Point(Point(parts[0])) : new GeomNode.Arc(Point(parts[0]), Point(parts[1]), (Side)Enum.Parse(typeof(Side), parts[2]));
                polySeg.Insert(previous, node);
                previous = node;
            }
            polySeg.StartStation = startStation;
            return polySeg;
        }

        private static string Nodes(PolySeg polySeg)
        {
            List<string> nodes = new List<string>();
            for (int i = 0; i < polySeg.NumberOfNodes; i++)
            {
                GeomNode node = polySeg[i];
                GeomNode.Arc arc = node as GeomNode.Arc;
                nodes.Add(arc == null ? Text(node.Point) : Text(node.Point) + "@" + Text(arc.RadiusPoint) + "@" + arc.Side);
            }
            return string.Join(";", nodes);
        }

        private static uint Serial(Guid guid)
        {
            return (uint)BitConverter.ToInt32(guid.ToByteArray(), 0);
        }

        private static string Get(Dictionary<string, string> f, string key, string fallback)
        {
            string value;
            return f.TryGetValue(key, out value) ? value : fallback;
        }

        private static IEnumerable<string> List(string text)
        {
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static Point3D Point(string text)
        {
            double[] values = text.Split(',').Select(Num).ToArray();
            return new Point3D(values[0], values[1], values.Length > 2 ? values[2] : double.NaN);
        }

        private static int[] Ints(string text)
        {
            return text.Split(',').Select(v => int.Parse(v, Invariant)).ToArray();
        }

        private static string Text(Point3D point)
        {
            return string.Format(Invariant, "{0},{1},{2}", point.X, point.Y, point.Z);
        }

        private static double Num(string text)
        {
            return double.Parse(text, Invariant);
        }

        private static uint UInt(string text)
        {
            return uint.Parse(text, Invariant);
        }

        private static bool Bool(string text)
        {
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}

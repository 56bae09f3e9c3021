namespace Brimeto.SCS900.Data.VclData
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;
  using Brimeto.Notelib;
  using Brimeto.SCS900.Framework.Data;
  using Brimeto.Vce.Alignment;
  using Brimeto.Vce.Core.Components;
  using Brimeto.Vce.Gem;
  using Brimeto.Vce.Interfaces.Client;
  using Brimeto.Vce.Interfaces.Core;
  using Brimeto.Vce.Interfaces.Point;
  using Brimeto.Vce.Interfaces.SnapIn;
  using Brimeto.Vce.Utility;
  using CadPoint = Brimeto.Vce.ForeignCad.Point;
  using Corridor = Brimeto.Vce.Corridor.Corridor;
  using IName = Brimeto.Vce.Interfaces.SnapIn.IName;
  using IPolyseg = Brimeto.Vce.Interfaces.SnapIn.IPolyseg;
  using IRepresentGraphically = Brimeto.Vce.Interfaces.SnapIn.IRepresentGraphically;
  using IViewMember = Brimeto.Vce.Interfaces.SnapIn.IViewMember;
  using Layer = Brimeto.Vce.Core.Components.Layer;
  using Leader = Brimeto.Vce.ForeignCad.Leader;
  using Point3D = Brimeto.Vce.Geometry.Point3D;
  using PolySeg = Brimeto.Vce.Geometry.PolySeg.PolySeg;
  using Results = Brimeto.Vce.Gem.DtmVolumes.Results;
  using Segment = Brimeto.Vce.Geometry.PolySeg.Segment.Segment;
  using SegmentArc = Brimeto.Vce.Geometry.PolySeg.Segment.Arc;
  using SegmentLine = Brimeto.Vce.Geometry.PolySeg.Segment.Line;
  using SegmentType = Brimeto.Vce.Geometry.PolySeg.Segment.Type;
  using Settings = Brimeto.Vce.Gem.DtmVolumes.Settings;
  using Side = Brimeto.Vce.Geometry.Side;
  using Summary = Brimeto.Vce.Gem.DtmVolumes.Summary;

  /// <summary>
  /// VCL Project wrapper
  /// </summary>
  public partial class VCLProject : IVCLProject
  {
    // this means "no color override" - we use Int32 here, so need to compare against an Int32 and not an Int16.
    private const int b_VALUE_OVERRIDE_BYLAYER = -0x02000000;

    // Elevation written for points that have no height
    private const double NullElevation = -9.99e+27;

    // VCL Project
    private readonly Project m_Project;

    /// <summary>
    /// The surface built from the measured points for a volume computation
    /// </summary>
    protected Model3D m_surface;

    /// <summary>
    /// The isopach produced by a volume computation
    /// </summary>
    protected Model3D m_isopach;

    /// <summary>
    /// The layers used to look up the layer names of the items
    /// </summary>
    private LayerCollection m_layers;

    /// <summary>
    /// A cache of the corridors in the project. We store them so we can find them again when a corridor surface references one, 
    /// and to prevent duplication.
    /// </summary>
    private readonly Dictionary<uint, VCLCorridor> m_corridorCache = new Dictionary<uint, VCLCorridor>();

    /// <summary>
    /// Our list of utility networks
    /// </summary>
    private readonly List<UtilityNetwork> m_UtilityNetworks = new List<UtilityNetwork>();

    /// <summary>
    /// A list of the utility runs found in the project
    /// </summary>
    private readonly List<UtilityRunAdapter> m_finalUtilityRuns = new List<UtilityRunAdapter>();

    /// <summary>
    /// Map from utility lines to the URuns they're in.
    /// </summary>
    private readonly Dictionary<UtilityLine, UtilityRunAdapter> m_lineToRunMap = new Dictionary<UtilityLine, UtilityRunAdapter>();

    /// <summary>
    /// Map from node in the network to the shape point created for it.
    /// </summary>
    private readonly Dictionary<UtilityNode, ShapePoint> m_NodeVCLToNBMap = new Dictionary<UtilityNode, ShapePoint>();

    /// <summary>
    /// When we parse the VCL Snapins, we create the corresponding supported NodeTypes
    /// This collection contains each type found
    /// </summary>
    private readonly List<SupportedUtilityNodeType> m_NodeTypes = new List<SupportedUtilityNodeType>();

    private readonly Dictionary<Brimeto.SCS900.Framework.Data.Tuple<string, string>, int> exceptions = new Dictionary<Brimeto.SCS900.Framework.Data.Tuple<string, string>, int>();

    /// <summary>
    /// Create a .Net "wrapper" for a VCL Project
    /// </summary>
    public VCLProject(Project project)
    {
      m_Project = project;
    }

    /// <summary>
    /// The wrapped project
    /// </summary>
    public Project Project
    {
      get { return m_Project; }
    }

    /// <summary>
    /// The utility node types found in the project
    /// </summary>
    public IEnumerable<SupportedUtilityNodeType> NodeTypes
    {
      get { return m_NodeTypes; }
    }

    /// <summary>
    /// The number of utility networks found in the project
    /// </summary>
    public int NumberOfNetworks
    {
      get { return m_UtilityNetworks.Count; }
    }

    /// <summary>
    /// Create a (non-enumerable) array to hold all the SNAPIns in the project
    /// </summary>
    public List<IVCLSnapIn> SnapIns
    {
      get
      {
        List<IVCLSnapIn> snapIns = new List<IVCLSnapIn>();

        WorldView world = m_Project.GetMemberContainer(MandatoryContainers.WorldView) as WorldView;

        // Loop through the SnapIns
        foreach (ISnapIn snapIn in world)
        {
          if (snapIn is Model3D)
          {
            snapIns.Add(new VCLModel3D(snapIn as Model3D));
          }
          else if (snapIn is IPolyseg)
          {
            snapIns.Add(new VCLPolySeg(snapIn as IPolyseg));
          }
          else if (snapIn is IPoint)
          {
            snapIns.Add(new VCLPoint(snapIn as IPoint));
          }
        }

        return snapIns;
      }
    }

    /// <summary>
    /// Get a profile view per the serial number of the horizontal alignment in a profile view
    /// </summary>
    public IVCLProfileView Lookup(int horizontalAlignmentSerialNumber)
    {
      if (m_Project.Concordance.Lookup((uint)horizontalAlignmentSerialNumber) is ProfileView profileView)
        return new VCLProfileView(profileView);

      return null;
    }

    /// <summary>
    /// The serial number of this project.
    /// </summary>
    public int HorizontalAlignmentSerialNumber
    {
      get { return (int)m_Project.SerialNumber; }
    }

    /// <summary>
    /// Get the name of the layer an item is on, or null if it has none.
    /// </summary>
    public static string GetItemLayer(ISnapIn snapIn, LayerCollection layers)
    {
      if (layers == null || snapIn == null)
        return null;

      IViewMember viewMember = snapIn as IViewMember;
      if (viewMember == null)
        return null;

      Layer layer = layers.Lookup(viewMember.Layer) as Layer;
      if (layer == null)
        return null;

      return layer.Name;
    }

    /// <summary>
    /// Count an exception that occurred while reading the project
    /// </summary>
    private void RecordException(string message, string stackTrace)
    {
      Brimeto.SCS900.Framework.Data.Tuple<string, string> key = new Brimeto.SCS900.Framework.Data.Tuple<string, string>(message, stackTrace);
      if (!exceptions.ContainsKey(key))
        exceptions[key] = 0;

      exceptions[key] = exceptions[key] + 1;
    }

    /// <summary>
    /// Log each counted exception with the number of times it occurred
    /// </summary>
    private void LogExceptions()
    {
      foreach (KeyValuePair<Brimeto.SCS900.Framework.Data.Tuple<string, string>, int> exception in exceptions)
      {
        string message = string.Format(XorCharTransform.Transform("", 57497), exception.Key.Item1, exception.Value);
        ApplicationLoggerHolder.Logger.Log(LoggingLevels.Info, message);
      }
    }

    /// <summary>
    /// Convert a segment of a polyseg into a shape segment in world coordinates.
    /// </summary>
    private IGCSegment CreateSegment(VclDocument document, PolySeg polySeg, Segment segment)
    {
      switch (segment.Type)
      {
        case SegmentType.Line:
          {
            SegmentLine line = segment as SegmentLine;
            Point3D beginPoint = new Point3D(line.BeginPoint);
            Point3D endPoint = new Point3D(line.EndPoint);
            polySeg.ConvertToWCS(ref beginPoint);
            polySeg.ConvertToWCS(ref endPoint);
            return new LineSegment(
              new ShapePoint(document, new NLLocation(beginPoint.X, beginPoint.Y, double.IsNaN(beginPoint.Z) ? NullElevation : beginPoint.Z), "", line.BeginStation),
              new ShapePoint(document, new NLLocation(endPoint.X, endPoint.Y, double.IsNaN(endPoint.Z) ? NullElevation : endPoint.Z), "", line.EndStation));
          }
        case SegmentType.Arc:
          return CreateArcSegment(document, polySeg, segment as SegmentArc);
        default:
          return null;
      }
    }

    /// <summary>
    /// Convert a segment of a utility line into a shape segment in world coordinates, stationed along the polyline.
    /// </summary>
    private IGCSegment CreateUtilitySegment(VclDocument document, PolySeg polySeg, Segment segment, UtilityLinePolyline polyline)
    {
      switch (segment.Type)
      {
        case SegmentType.Line:
          {
            SegmentLine line = segment as SegmentLine;
            Point3D beginPoint = new Point3D(line.BeginPoint);
            Point3D endPoint = new Point3D(line.EndPoint);
            polySeg.ConvertToWCS(ref beginPoint);
            polySeg.ConvertToWCS(ref endPoint);
            NLLocation begin = new NLLocation(beginPoint.X, beginPoint.Y, double.IsNaN(beginPoint.Z) ? NullElevation : beginPoint.Z);
            NLLocation end = new NLLocation(endPoint.X, endPoint.Y, double.IsNaN(endPoint.Z) ? NullElevation : endPoint.Z);
            return new LineSegment(
              new ShapePoint(document, begin, "", polyline.Station(begin)),
              new ShapePoint(document, end, "", polyline.Station(end)));
          }
        case SegmentType.Arc:
          return CreateArcSegment(document, polySeg, segment as SegmentArc);
        default:
          return null;
      }
    }

    /// <summary>
    /// Convert an arc into a shape arc in world coordinates.
    /// </summary>
    private ArcSegment CreateArcSegment(VclDocument document, PolySeg polySeg, SegmentArc arc)
    {
      Point3D beginPoint = new Point3D(arc.BeginPoint);
      Point3D endPoint = new Point3D(arc.EndPoint);
      Point3D radiusPoint = new Point3D(arc.RadiusPoint);

      // The arc only keeps its heights when both ends have one
      if (double.IsNaN(beginPoint.Z) || double.IsNaN(endPoint.Z))
      {
        beginPoint.Z = double.NaN;
        endPoint.Z = double.NaN;
      }
      if (double.IsNaN(beginPoint.Z) && double.IsNaN(endPoint.Z) && !double.IsNaN(radiusPoint.Z))
        radiusPoint.Z = double.NaN;

      polySeg.ConvertToWCS(ref beginPoint);
      polySeg.ConvertToWCS(ref endPoint);
      polySeg.ConvertToWCS(ref radiusPoint);

      ShapePoint begin = new ShapePoint(document, new NLLocation(beginPoint.X, beginPoint.Y, double.IsNaN(beginPoint.Z) ? NullElevation : beginPoint.Z), "", arc.BeginStation);
      begin.IsFlagged = double.IsNaN(beginPoint.Z);
      ShapePoint end = new ShapePoint(document, new NLLocation(endPoint.X, endPoint.Y, double.IsNaN(endPoint.Z) ? NullElevation : endPoint.Z), "", arc.EndStation);
      end.IsFlagged = double.IsNaN(endPoint.Z);

      if (double.IsNaN(radiusPoint.Z) && !double.IsNaN(beginPoint.Z) && !double.IsNaN(endPoint.Z))
        radiusPoint.Z = (begin.Z + end.Z) / 2d;
      else if (double.IsNaN(radiusPoint.Z))
        radiusPoint.Z = NullElevation;

      return new ArcSegment(begin, new NLLocation(radiusPoint.X, radiusPoint.Y, radiusPoint.Z), end, arc.Side == Side.Right);
    }

    /// <summary>
    /// Work out the color and line weight of an item, taking the layer overrides into account.
    /// Returns false if the item is hidden.
    /// </summary>
    private bool GetDisplayAttributes(ISnapIn snapIn, IRenderingFilter filter, out int color, out int lineWeight)
    {
      color = -1;
      lineWeight = 0;

      ILinearViewMember linearMember = snapIn as ILinearViewMember;
      if (linearMember != null)
        lineWeight = linearMember.Weight;

      IViewMember viewMember = snapIn as IViewMember;
      if (viewMember != null)
      {
        if (!viewMember.Visible)
          return false;

        if (!viewMember.Color.IsEmpty)
          color = viewMember.Color.ToArgb();

        OverrideByLayer layerOverride = filter.GetLayerOverride(viewMember.Layer);
        if (layerOverride != null)
        {
          if (!layerOverride.Visible)
            return false;

          if (color == -1 || color == b_VALUE_OVERRIDE_BYLAYER)
          {
            Color layerColor = layerOverride.ByLayerColor;
            if (!layerColor.IsEmpty && layerOverride.ByLayerColor.ToArgb() != -1)
              color = layerOverride.ByLayerColor.ToArgb();
          }

          if (layerOverride.ByLayerLineWeight >= 0)
            lineWeight = layerOverride.ByLayerLineWeight;
        }
      }

      if (color == -1 || color == b_VALUE_OVERRIDE_BYLAYER)
        color = ColorHelper.BlackColor;

      return true;
    }

    /// <summary>
    /// Add a utility line to the shape store as a polyline linked to its run.
    /// </summary>
    private void AddUtilityLine(UtilityLine line, UtilityRunAdapter run, VclDocument document, IShapeObjectStore store, IRenderingFilter filter)
    {
      int color;
      int lineWeight;
      if (!GetDisplayAttributes(line, filter, out color, out lineWeight))
        return;

      IPolyseg linePolyseg = line;
      IModel3DCompSettings settings = Model3DCompSettings.ProvideSettingsObject(m_Project);
      PolySeg polySeg = ((IHorizontalPolyseg)linePolyseg).ComputePolySeg().Linearize(settings.HorzProximityTolerance, settings.VertProximityTolerance, 1e+10, ((IVerticalPolyseg)linePolyseg).ComputeVerticalPolySeg(), false);
      if (polySeg.FirstSegment == null && polySeg.LastSegment == null)
      {
        ApplicationLoggerHolder.Logger.Log(LoggingLevels.Debug, XorCharTransform.Transform("", 57892));
        polySeg = ((IHorizontalPolyseg)linePolyseg).ComputePolySeg();
      }

      string name = line != null ? ((IName)line).Name : string.Empty;
      if (string.IsNullOrEmpty(name) && line != null)
        name = ((AlignmentBase)line).Name;

      string layerName = GetItemLayer(line, m_layers);

      UtilityLinePolyline polyline = new UtilityLinePolyline(document, new VCLPolySeg(polySeg), line, run);
      for (Segment segment = polySeg.FirstSegment; segment != null; segment = polySeg.Next(segment))
      {
        if (segment.Visible)
          polyline.AddSegment(CreateUtilitySegment(document, polySeg, segment, polyline));
      }

      polyline.SetColor(Color.FromArgb(color));
      if (name == XorCharTransform.Transform("", 62478))
        name = string.Empty;
      polyline.Label = name;

      if (layerName != null)
        polyline.Layer = new ShapeLayer { Title = layerName };

      run.AddLink(polyline);
      store.AddPolyline(polyline);
    }

    /// <summary>
    /// Add a polyseg to the shape store as a polyline.
    /// </summary>
    private void AddPolysegShape(IPolyseg item, VclDocument document, IShapeObjectStore store, IRenderingFilter filter)
    {
      ISnapIn snapIn = item as ISnapIn;
      int color;
      int lineWeight;
      if (!GetDisplayAttributes(snapIn, filter, out color, out lineWeight))
        return;

      PolySeg polySeg = item.ComputePolySeg();
      Polyline polyline = new Polyline(document, new VCLPolySeg(polySeg));
      for (Segment segment = polySeg.FirstSegment; segment != null; segment = polySeg.Next(segment))
      {
        if (segment.Visible)
          polyline.AddSegment(CreateSegment(document, polySeg, segment));
      }

      polyline.SetColor(Color.FromArgb(color));
      string name = item is IName ? ((IName)item).Name : string.Empty;
      if (name == XorCharTransform.Transform("", 62478))
        name = string.Empty;
      polyline.Label = name;

      string layerName = GetItemLayer(snapIn, m_layers);
      if (layerName != null)
        polyline.Layer = new ShapeLayer { Title = layerName };

      store.AddPolyline(polyline);
    }

    /// <summary>
    /// Add a corridor to the shape store as a polyline along its horizontal alignment.
    /// </summary>
    private void AddCorridorShape(Corridor corridor, VclDocument document, IShapeObjectStore store)
    {
      VCLCorridor vclCorridor;
      if (!m_corridorCache.TryGetValue(corridor.SerialNumber, out vclCorridor))
      {
        vclCorridor = new VCLCorridor(corridor);
        m_corridorCache[corridor.SerialNumber] = vclCorridor;
      }

      ProfileView profileView = m_Project.Concordance.Lookup((uint)vclCorridor.HorizontalAlignmentSerialNumber) as ProfileView;
      if (profileView == null)
        return;

      PolySeg polySeg = profileView.ComputePolySeg();
      CorridorPolyline polyline = new CorridorPolyline(document, vclCorridor, new VCLPolySeg(polySeg));
      for (Segment segment = polySeg.FirstSegment; segment != null; segment = polySeg.Next(segment))
        polyline.AddSegment(CreateSegment(document, polySeg, segment));

      store.AddPolyline(polyline);
    }

    /// <summary>
    /// Add a utility node to the shape store as a point of the matching node type.
    /// </summary>
    private void AddUtilityNode(UtilityNode node, VclDocument document, IShapeObjectStore store, IRenderingFilter filter)
    {
      int color;
      int lineWeight;
      if (!GetDisplayAttributes(node, filter, out color, out lineWeight))
        return;

      CadPoint point = node;

      string name = node != null ? ((IName)node).Name : string.Empty;
      if (string.IsNullOrEmpty(name) && node != null)
        name = node.Name;

      string layerName = GetItemLayer(node, m_layers);

      UtilityNodePoint nodePoint;
      switch (node.NodeType)
      {
        case UtilityNodeType.Headwall:
          nodePoint = new HeadwallNodePoint(document, point.Position.X, point.Position.Y, point.Position.Z, name, null, node);
          break;
        case UtilityNodeType.Manhole:
        case UtilityNodeType.CatchBasin:
          nodePoint = new ManholeNodePoint(document, point.Position.X, point.Position.Y, point.Position.Z, name, null, node);
          break;
        case UtilityNodeType.JunctionBox:
          nodePoint = new JunctionBoxNode(document, point.Position.X, point.Position.Y, point.Position.Z, name, null, node);
          break;
        default:
          nodePoint = new UtilityNodePoint(document, point.Position.X, point.Position.Y, point.Position.Z, name, null, node);
          break;
      }

      if (!m_NodeTypes.Contains(nodePoint.NodeType))
        m_NodeTypes.Add(nodePoint.NodeType);

      nodePoint.SetColor(Color.FromArgb(color));
      if (name == XorCharTransform.Transform("", 62478))
        name = string.Empty;
      nodePoint.Name = name;

      if (layerName != null)
        nodePoint.Layer = new ShapeLayer { Title = layerName };

      m_NodeVCLToNBMap.Add(node, nodePoint);
      store.AddPoint(nodePoint);
    }

    /// <summary>
    /// Add the inspections measured at a utility node to the shape store.
    /// </summary>
    private void AddNodeInspections(UtilityNode node, List<UtilityInspectionGroup> groups, VclDocument document, IShapeObjectStore store)
    {
      foreach (UtilityInspectionGroup group in groups)
      {
        foreach (UtilityInspection inspection in group.Inspections())
        {
          MeasuredInspectionPoint point = new MeasuredInspectionPoint(document, inspection.Position.X, inspection.Position.Y, inspection.Position.Z, node.Guid, inspection);
          store.AddPoint(point);
        }
      }
    }

    /// <summary>
    /// Add the inspections measured along a utility line to the shape store. Inspections that can't be linked yet are
    /// put in the pending list.
    /// </summary>
    private void AddLineInspections(UtilityLine line, List<UtilityInspectionGroup> groups, VclDocument document, IShapeObjectStore store, Dictionary<KeyValuePair<Guid, string>, LinkedInspectionPoint> linkedPoints, List<MeasuredInspectionPoint> pendingPoints)
    {
      foreach (UtilityInspectionGroup group in groups)
      {
        foreach (UtilityInspection inspection in group.Inspections())
        {
          Guid inspectionGuid = Guid.Empty;
          KeyValuePair<Guid, string> key = new KeyValuePair<Guid, string>(inspection.ResultID, inspection.Name);

          if (inspection.LinkedUtilityInspections.Count() == 1)
          {
            linkedUtilityInspection linked = inspection.LinkedUtilityInspections.First();
            LinkedInspectionPoint linkedPoint = new LinkedInspectionPoint(document, linked.Position.X, linked.Position.Y, linked.Position.Z, linked, inspection);
            linkedPoints[key] = linkedPoint;
            store.AddPoint(linkedPoint);
            inspectionGuid = linked.Guid;
          }

          if (inspectionGuid == Guid.Empty && linkedPoints.ContainsKey(key))
            inspectionGuid = linkedPoints[key].InspectionGuid;

          MeasuredInspectionPoint point = new MeasuredInspectionPoint(document, inspection.Position.X, inspection.Position.Y, inspection.Position.Z, inspectionGuid, inspection);
          if (inspectionGuid != Guid.Empty)
            store.AddPoint(point);
          else
            pendingPoints.Add(point);
        }
      }
    }

    /// <summary>
    /// Walk the members of a container and add the drawable items to the shape store.
    /// </summary>
    private void PopulateShapes(VclDocument document, IShapeObjectStore store, IMemberManagement members, IRenderingFilter filter, IBlockRenderingContext blockContext)
    {
      foreach (ISnapIn snapIn in members)
      {
        Corridor corridor = snapIn as Corridor;
        if (corridor != null)
        {
          if (corridor.CorridorSurfacesCount > 0)
            AddCorridorShape(corridor, document, store);

          continue;
        }

        if (snapIn is Model3D)
          continue;

        if (snapIn is UtilityNode)
        {
          AddUtilityNode(snapIn as UtilityNode, document, store, filter);
          continue;
        }

        if (snapIn is UtilityLine)
        {
          UtilityRunAdapter lineRun = null;
          foreach (UtilityRunAdapter run in m_finalUtilityRuns)
          {
            if (run.MatchesRun(members))
            {
              lineRun = run;
              break;
            }
          }

          if (lineRun != null)
            m_lineToRunMap.Add(snapIn as UtilityLine, lineRun);

          continue;
        }

        if (snapIn is UtilityRun)
          m_finalUtilityRuns.Add(new UtilityRunAdapter(document, snapIn as UtilityRun));

        if (snapIn is UtilityNetwork)
          m_UtilityNetworks.Add(snapIn as UtilityNetwork);

        if (snapIn is IMemberManagement && !(snapIn is IViewSite))
          PopulateShapes(document, store, (IMemberManagement)snapIn, filter, blockContext);

        if (snapIn is IPolyseg && !(snapIn is Leader))
        {
          try
          {
            AddPolysegShape(snapIn as IPolyseg, document, store, filter);
            continue;
          }
          catch (Exception ex)
          {
            RecordException(ex.Message, ex.StackTrace);
          }
        }

        IRepresentGraphically graphic = snapIn as IRepresentGraphically;
        if (graphic != null)
        {
          using (VCLBagControl bag = new VCLBagControl(document, m_layers, snapIn, store))
          {
            try
            {
              graphic.Refresh(bag, filter, blockContext);
            }
            catch (Exception ex)
            {
              RecordException(ex.Message, ex.StackTrace);
            }
          }
        }
      }
    }

    //// ///////////////////////////////////////////////////////////////////////////////
    // Construction/IVCLProject interface code bits.
    //// ///////////////////////////////////////////////////////////////////////////////
    #region construction stuff

    /// <summary>
    /// Build a model3D for a surface.
    /// </summary>
    /// <param name="surfacePoints">list of points to build into a surface</param>
    /// <returns>Null if failed, or a Model3D with the surface in it.</returns>
    protected Model3D CreateSurface(List<IGCPoint> surfacePoints)
    {
      Model3D newSurface;
      WorldView worldView = Project.GetMemberContainer(MandatoryContainers.WorldView) as WorldView;
      newSurface = (Model3D)worldView.Add(typeof(Model3D));
      
      // Add all the vertices
      GemBatchBuilder vertices = newSurface.GetGemBatchBuilder();
      foreach (IGCPoint node in surfacePoints)
      {
        Point3D p = new Point3D(node.Location.x, node.Location.y, node.Location.z);
        vertices.AddVertex(ref p);
      }
      
      // Create the surface triangles from the vertices
      if (false == vertices.Commit())
      {
        return null;
      }

      if (false == newSurface.ConstructSurface())
      {
        worldView.Remove(newSurface.SerialNumber);
        return null;
      }

      return newSurface;
    }
    
    /// <summary>
    /// Save the file containing the volume-surface points (which we add to the VCL doc.)
    /// </summary>
    /// <param name="vclFileForVolumePoints"></param>
    /// <returns></returns>
    public bool SaveVolumeSurface(string vclFileForVolumePoints)
    {
      if (vclFileForVolumePoints == null)
        return false;

      try
      {
        SaveVCLDoc(vclFileForVolumePoints);
        return true;
      }
      catch (Exception ex)
      {
        ApplicationLoggerHolder.Logger.Log(LoggingLevels.Error, ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Removes a ground surface from the project.
    /// </summary>
    public bool DeleteVolumeSurface()
    {
      WorldView worldView = Project.GetMemberContainer(MandatoryContainers.WorldView) as WorldView;
      if (m_isopach != null)
      {
        worldView.Remove(m_isopach.SerialNumber);
        m_isopach = null;
      }
      if (m_surface != null)
      {
        worldView.Remove(m_surface.SerialNumber);
        m_surface = null;
      }

      return true;
    }

    /// <summary>
    /// Save the file containing all snapins in this project.
    /// </summary>
    /// <param name="vclFileForVolumePoints"></param>
    private void SaveVCLDoc(string vclFileForVolumePoints)
    {
      Vce.Core.Projects.SaveAs(Project, vclFileForVolumePoints, true);
    }


    /// <summary>
    /// Main Entry Point for doing a volume calculation.
    /// </summary>
    /// <param name="surface">Surface against which to compute the volume</param>
    /// <param name="dSurfaceOffset">An offset factor for the surface used by the computation</param>
    /// <param name="dTotalVolume">Total </param>
    /// <param name="dVolumeCut">Computed Cut Volume</param>
    /// <param name="dVolumeFill">Computed fill volume</param>
    /// <param name="dScaleFactor">a scaling factor to apply to the computed volumes</param>
    /// <param name="surfacePoints">A List of SC:S internal IGCPoint objects that hold the new surface</param>
    /// <returns></returns>
    public bool ComputeVolumeAgainstSurface(IVCLModel3D surface, double dSurfaceOffset, List<IGCPoint> surfacePoints, double dScaleFactor, out double dTotalVolume, out double dVolumeCut, out double dVolumeFill)
    {
      dTotalVolume = dVolumeCut = dVolumeFill = NullElevation;

      if (m_surface != null || m_isopach != null)
        return false;

      // For the base surface against which we measure, set up the object
      VCLModel3D baseSurface = surface as VCLModel3D;
      if (baseSurface == null || baseSurface.Model3D == null)
        return false;

      // Create the surface against which we measure
      m_surface = CreateSurface(surfacePoints);
      if (m_surface == null)
        return false;

      WorldView worldView = Project.GetMemberContainer(MandatoryContainers.WorldView) as WorldView;

      // Set up the parameters for the volume computation
      Settings settings = new Settings();
      settings.zIndex = 0;
      settings.method = Vce.Gem.DtmVolumes.Method.method3;
      settings.zIncrement = 0;
      settings.verticalAdjustment = dSurfaceOffset;
      settings.boundary = null;
      settings.summary = Summary.none;

      m_isopach = (Model3D)worldView.Add(typeof(Model3D));
      m_isopach.Name = "Surface Volume Isopach";

      Results volResults;
      Model3D.ComputeVolumes(settings, baseSurface.Model3D, m_surface, m_isopach, out volResults);
      dVolumeCut = volResults.volumesFill[0];
      dVolumeFill = volResults.volumesCut[0];

      if (dVolumeFill <= dVolumeCut)
        dTotalVolume = dVolumeCut - dVolumeFill;
      else
        dTotalVolume = dVolumeFill - dVolumeCut;

      // Scale the result by the controls scale factor if necessary
      if (dScaleFactor != 0.0)
      {
        double factor = 1.0 + (dScaleFactor);
        dTotalVolume *= factor;
        dVolumeCut *= factor;
        dVolumeFill *= factor;
      }
      
      return true;
    }

    /// <summary>
    /// Get the volume surface's shape data. May throw!
    /// </summary>
    /// <param name="dBaseArea"></param>
    /// <param name="dBasePerimeter"></param>
    /// <param name="dSurfaceArea"></param>
    /// <returns></returns>
    public bool GetVolumeSurfaceInfo(out double dBaseArea, out double dBasePerimeter, out double dSurfaceArea)
    {
      dBaseArea = dBasePerimeter = dSurfaceArea = NullElevation;

      if (m_surface == null)
        return false;

      double[] heights = new double[] { };
      var stats = m_surface.GetStatistics(null, heights);
      dBaseArea = stats.AreaPlan;

      dSurfaceArea = stats.AreaSurface;

      Point3D[] outlinePoints = m_surface.ExtractOutlines();
      PolySeg poly = new PolySeg();
      poly.Add(outlinePoints);

      dBasePerimeter = poly.Length();

      return true;
    }
    #endregion construction stuff

    /// <summary>
    /// Hand the shape store the shapes of the project: points, polysegs, corridors, utility nodes, lines
    /// and runs, and the inspections measured on them.
    /// </summary>
    public void Refresh(IGCDocument ownerDocument, IShapeObjectStore store)
    {
      VclDocument document = ownerDocument as VclDocument;
      WorldView worldView = m_Project.GetMemberContainer(MandatoryContainers.WorldView) as WorldView;
      m_layers = m_Project.GetMemberContainer(MandatoryContainers.Layers) as LayerCollection;

      // Each load starts from empty lists and maps.
      m_NodeVCLToNBMap.Clear();
      m_lineToRunMap.Clear();
      m_finalUtilityRuns.Clear();
      m_UtilityNetworks.Clear();
      m_NodeTypes.Clear();
      PopulateShapes(document, store, worldView, m_layers, null);

      foreach (KeyValuePair<UtilityLine, UtilityRunAdapter> lineRun in m_lineToRunMap)
        AddUtilityLine(lineRun.Key, lineRun.Value, document, store, m_layers);

      foreach (UtilityRunAdapter run in m_finalUtilityRuns)
      {
        AlignmentPolyline alignment = run.BuildAlignment(m_NodeVCLToNBMap);
        if (alignment != null)
          store.AddPolyline(alignment);
      }

      List<UtilityInspectionGroup> groups = InspectionCollection.ProvideInspectionCollection(m_Project).OfType<UtilityInspectionGroup>().ToList();
      foreach (UtilityNode node in m_NodeVCLToNBMap.Keys)
        AddNodeInspections(node, groups.Where(group => group.Inspections().Any(inspection => inspection.InspectionGeometry == node)).ToList(), document, store);

      Dictionary<KeyValuePair<Guid, string>, LinkedInspectionPoint> linkedPoints = new Dictionary<KeyValuePair<Guid, string>, LinkedInspectionPoint>();
      List<MeasuredInspectionPoint> pendingPoints = new List<MeasuredInspectionPoint>();
      foreach (UtilityLine line in m_lineToRunMap.Keys)
        AddLineInspections(line, groups.Where(group => group.Inspections().Any(inspection => inspection.InspectionGeometry == line)).ToList(), document, store, linkedPoints, pendingPoints);

      foreach (MeasuredInspectionPoint pending in pendingPoints)
      {
        KeyValuePair<Guid, string> key = new KeyValuePair<Guid, string>(pending.Inspection.ResultID, pending.Inspection.Name);
        if (linkedPoints.ContainsKey(key))
          store.AddPoint(new MeasuredInspectionPoint(pending, linkedPoints[key].InspectionGuid, Guid.Empty));
      }

      LogExceptions();
    }

    /// <summary>
    /// Walk the members of the world view for the given document
    /// </summary>
    public void PopulateVclSurfaces(IGCDocument ownerDocument)
    {
      WorldView worldView = m_Project.GetMemberContainer(MandatoryContainers.WorldView) as WorldView;
      PopulateVclSurfaces(ownerDocument as VclDocument, worldView);
    }

    private void PopulateVclSurfaces(VclDocument ownerDocument, IMemberManagement memberManagement)
    {
      foreach (ISnapIn item in memberManagement)
      {
      }
    }
  }
}

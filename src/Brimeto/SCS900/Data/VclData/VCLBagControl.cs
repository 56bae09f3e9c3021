/*
 * Turns drawing calls made through the bag control interface into shape objects and adds them to
 * the IShapeObjectStore given at construction. Only the arc, polyline and marker calls create
 * objects. Each one builds a Polyline or a point against the owner document, takes its label from
 * the entity when the entity has a name, and attaches a new ShapeLayer titled from
 * VCLProject.GetItemLayer for that entity and layer set. Patch and surface requests return nested
 * objects that accept triangulated data and drop it, keeping only a few display settings.
 * VCLProfileView wraps an alignment ProfileView so that its polyseg and horizontal alignment come
 * back as framework wrappers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Graphics;
using Brimeto.Vce.Interfaces.SnapIn;
using Brimeto.Vce.Core.Components;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Interfaces.SurveyCAD;
using Brimeto.Vce.Interfaces.Utility;
using Brimeto.Vce.Utility;
using Brimeto.Vce.Alignment;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Graphic targeting the bag interface which then adds them to the
    /// shape object store with their layer membership.
    /// </summary>
    public class VCLBagControl : IDisposable, IBagControl
    {
        /// <summary>
        /// IndependentMarker and Polyline put this in place of any incoming Z that is NaN; the fact
        /// that the Z was missing is kept separately in the IsFlagged property of the marker or
        /// polyline.
        /// </summary>
        private const double NullZValue = -9.99e+27;

        /// <summary>
        /// Receives every polyline and point this control produces; the constructor also hands it
        /// to the VCLPatch it creates.
        /// </summary>
        private IShapeObjectStore _store;
        /// <summary>
        /// Passed to every Polyline and point constructor called in this class.
        /// </summary>
        private VclDocument _doc;
        private VCLPatch _patch;
        /// <summary>
        /// The entity being drawn: it supplies the label when it implements IName, decides the
        /// point type in IndependentMarker, and together with _layers selects the layer title for
        /// each shape.
        /// </summary>
        private ISnapIn _entity;
        private LayerCollection _layers;
        private BagSurface _surface;
        private Matrix4D _modelSpaceMatrix;
        private bool _resolutionDependent = false;
        private int _stackingPriority = 0;
        private bool _autoFlip = false;
        private bool _fixedOrientation = false;
        private DisplayPriority _displayPriority = DisplayPriority.Normal;
        private Point3D _textInsertionPoint = new Point3D();

        /// <summary>
        /// Builds one VCLPatch over the same store and one BagSurface around that patch; Patch()
        /// and Surface() return these same two objects for the life of the instance. No argument is
        /// checked for null, so a null store only fails, with a NullReferenceException, when the
        /// first shape is added.
        /// </summary>
        public VCLBagControl(VclDocument ownerDocument, LayerCollection availableLayers, ISnapIn entity, IShapeObjectStore store)
        {
            _store = store;
            _doc = ownerDocument;
            _patch = new VCLPatch(store);
            _entity = entity;
            _layers = availableLayers;
            _surface = new BagSurface(_patch);
        }

        // IGraphicsOutput members

        public void AddSurfaceMaterial(uint serialNumber, string imageFile, double horizontalSize, double verticalSize)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stores the arc as a Polyline holding one ArcSegment through the start, middle and end
        /// points, labelled and layered the same way as Polyline() does.
        /// </summary>
        public void Arc(int weight, int color, Point3D startPoint, Point3D middlePoint, Point3D endPoint)
        {
            // Start and end become ShapePoints with empty name and symbol strings, while the
            // middle point is passed as a plain NLLocation; all three coordinates are passed
            // through as given.
            ArcSegment arc = new ArcSegment(
                new ShapePoint(_doc, startPoint.X, startPoint.Y, startPoint.Z, "", ""),
                new Brimeto.Notelib.NLLocation(middlePoint.X, middlePoint.Y, middlePoint.Z),
                new ShapePoint(_doc, endPoint.X, endPoint.Y, endPoint.Z, "", ""),
                false);
            // Casting null to IVCLPolyseg selects the constructor overload that takes a polyseg,
            // so the polyline is created with none behind it.
            Polyline pl = new Polyline(_doc, (IVCLPolyseg)null);
            pl.AddSegment(arc);

            // Only entities implementing IName give the polyline a label; otherwise Label keeps
            // whatever the Polyline constructor set.
            if (_entity is IName)
            {
                pl.Label = (_entity as IName).Name;
            }

            // A label equal to the string that XorCharTransform.Transform returns for these
            // arguments is cleared to String.Empty, so that one value never reaches the store as a
            // label.
            if (pl.Label == XorCharTransform.Transform("", 62478))
            {
                pl.Label = String.Empty;
            }

            // GetItemLayer resolves the entity's layer title from the available layers. When it
            // returns null, no layer is assigned here. Each shape gets its own new ShapeLayer,
            // even when titles repeat.
            string layer = VCLProject.GetItemLayer(_entity, _layers);
            if (layer != null)
            {
                ShapeLayer plp = new ShapeLayer();
                plp.Title = layer;
                pl.Layer = plp;
            }

            _store.AddPolyline(pl);
        }

        /// <summary>
        /// Builds a vector by setting Length and then Angle, and adds it to center; the angle is
        /// read in whatever units and reference direction Vector3D.Angle uses.
        /// </summary>
        private Point3D PointOnCircle(Point3D center, double length, double angle)
        {
            Vector3D vec = new Vector3D();
            vec.Length = length;
            vec.Angle = angle;

            return center + vec;
        }

        /// <summary>
        /// Turns the start and end angles into points with PointOnCircle and hands them to the
        /// three-point overload, which does the storing.
        /// </summary>
        public void Arc(int weight, int color,
            Point3D centerPoint, double radius,
            double startAngle, double endAngle)
        {
            Arc(weight, color,
                PointOnCircle(centerPoint, radius, startAngle),
                centerPoint,
                PointOnCircle(centerPoint, radius, endAngle));
        }

        /// <summary>
        /// This property, BuildState and CacheType report fixed values: callback architecture, a
        /// complete build and a display-medium cache; nothing in this class changes them.
        /// </summary>
        public GraphicsCacheArchitecture Architecture
        {
            get { return GraphicsCacheArchitecture.CallbackInterface; }
        }

        public void AttachedBitmapImage(System.Drawing.Image bitmap, string label, uint attachTo)
        {
            throw new NotImplementedException();
        }

        public void Begin(Matrix4D transform)
        {
            _modelSpaceMatrix = transform;
        }

        public void Begin()
        {
            _modelSpaceMatrix = new Matrix4D();
        }

        public void BitmapImage(double insertX, double insertY, double insertZ, System.Drawing.Image bitmap, string Name, double rotation, bool scalable)
        {
            throw new NotImplementedException();
        }

        public void BitmapImage(double insertX, double insertY, double insertZ, System.Drawing.Image bitmap, string Name, double rotation, string componentId, int color, bool scalable)
        {
            throw new NotImplementedException();
        }

        public StateOfBuild BuildState
        {
            get { return StateOfBuild.Complete; }
        }

        public GraphicCacheType CacheType
        {
            get { return GraphicCacheType.DisplayMedium; }
        }

        public void DeviceSpace(Point3D origin)
        {
            throw new NotImplementedException();
        }

        public void DisplayProperties(ColoringMethod colorMethod,
            TriangleRenderingMethod triangleRenderMethod,
            bool triangleEdges,
            bool triangleBackfaces,
            bool vertices,
            int numElev,
            double[] elevMap,
            Color[] elevColorMap,
            bool contourSmoothFill)
        {
            // Don't need this one.
        }

        public void End()
        {
            // Nothing to do
        }

        public void IndependentMarker(double insertX, double insertY, double insertZ,
            GraphicMarkerTypes type,
            System.Drawing.Color color,
            string label,
            System.Drawing.Color labelColor,
            double rotation,
            TextJustification justification,
            double scale)
        {
            // No symbol is set anywhere in this method, so every marker is created with a null
            // symbol.
            string symbol = null;
            ShapePoint mk = null;
            // Inspections are handled apart from other entities: an inspection that has its own
            // InspectionGeometry produces no point at all, and one without it becomes a
            // HiddenInspectionPoint linked to the inspection.
            UtilityInspection inspection = _entity as UtilityInspection;
            if (inspection != null)
            {
                if (inspection.InspectionGeometry != null)
                {
                    return;
                }

                mk = new HiddenInspectionPoint(_doc, insertX, insertY,
                    double.IsNaN(insertZ) ? NullZValue : insertZ,
                    label, symbol, inspection);
            }
            else
            {
                // Any other entity, including a null one (the "as" cast yields null and this
                // branch runs), becomes an EntityPoint linked to that entity.
                mk = new EntityPoint(_doc, insertX, insertY,
                    double.IsNaN(insertZ) ? NullZValue : insertZ,
                    label, symbol, _entity);
            }

            // Empty colors, and colors whose ToArgb is -1 (0xFFFFFFFF, opaque white), are replaced
            // with black. Any other color is kept, so Color.Red stays red while Color.White turns
            // black.
            mk.DisplayColor = !color.IsEmpty && color.ToArgb() != -1
                ? color
                : Color.Black;

            // The name is assigned from label here so that the check below can compare and clear
            // it; the check uses the same XorCharTransform test as polylines, with a different
            // numeric argument.
            mk.Name = label;
            if (mk.Name == XorCharTransform.Transform("", 63588))
                mk.Name = String.Empty;
            // Scale is truncated toward zero into PrimaryIndex. The overloads without a scale pass
            // 1.0, giving 1, while a scale of 2.7 gives 2 and -0.5 gives 0.
            mk.PrimaryIndex = (int)scale;
            // Flags the marker when the incoming Z was NaN, which is the same case in which
            // NullZValue was stored instead.
            mk.IsFlagged = double.IsNaN(insertZ);

            // Layer handling matches the polylines: a title from GetItemLayer produces a fresh
            // ShapeLayer, and null leaves the point without one.
            string layer = VCLProject.GetItemLayer(_entity, _layers);
            if (layer != null)
            {
                ShapeLayer plp = new ShapeLayer();
                plp.Title = layer;
                mk.Layer = plp;
            }

            _store.AddPoint(mk);
        }

        /// <summary>
        /// This overload and the ones below fill in defaults and end in the full overload. A
        /// missing scale becomes 1.0, a missing rotation and justification become 0.0 and
        /// BottomLeft, and a missing color becomes black.
        /// </summary>
        public void IndependentMarker(double insertX, double insertY, double insertZ,
            GraphicMarkerTypes type,
            Color color,
            string label,
            Color labelColor,
            double rotation, TextJustification justification)
        {
            IndependentMarker(insertX, insertY, insertZ, type, color, label, labelColor, rotation, justification, 1.0);
        }

        public void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, Color color, string label, Color labelColor, double scale)
        {
            IndependentMarker(insertX, insertY, insertZ, type, color, label, labelColor, 0.0, TextJustification.BottomLeft, scale);
        }

        public void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, Color color, string label, Color labelColor)
        {
            IndependentMarker(insertX, insertY, insertZ, type, color, label, labelColor, 1.0);
        }

        /// <summary>
        /// Forwards with black as the marker color; black is neither empty nor -1 in ARGB, so it
        /// reaches the point unchanged.
        /// </summary>
        public void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, string label, Color labelColor, double scale)
        {
            IndependentMarker(insertX, insertY, insertZ, type, System.Drawing.Color.Black, label, labelColor, scale);
        }

        public void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, string label, Color labelColor)
        {
            IndependentMarker(insertX, insertY, insertZ, type, System.Drawing.Color.Black, label, labelColor);
        }

        public uint IndependentVerticalLine(double worldX, Color color, System.Drawing.Drawing2D.DashStyle dashStyle)
        {
            throw new NotImplementedException();
        }

        public void IndependentLineMarker(double insertX, double insertY,
            double insertZ, GraphicMarkerTypes type,
            Color color, string label, Color labelColor,
            double rotation, TextJustification justification)
        {
            throw new NotImplementedException();
        }

        public void MergeLinesSegments()
        {
            // Don't need this one.
        }

        public void Mesh(Point3D origin, short width, short height, double separation, float[,] elevations)
        {
            throw new NotImplementedException();
        }

        public void ModelSpace()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports one model unit per pixel whatever the view, just as VerticalExaggerationFactor
        /// reports a constant 1.0.
        /// </summary>
        public double ModelUnitsPerPixel()
        {
            return 1.0;
        }

        /// <summary>
        /// Returns the VCLPatch created in the constructor; the same instance is also reachable as
        /// Surface().Patch().
        /// </summary>
        public IPatch Patch()
        {
            return _patch;
        }

        public void RaptorSurface(IRaptorSurface raptorSurface)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the single BagSurface created in the constructor.
        /// </summary>
        public ISurface Surface()
        {
            return _surface;
        }

        public void PointCloud(Brimeto.Vce.Geometry.Vector3D coordinateOffset, float[] vertexCoordinates, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, uint>> serialMap, System.Drawing.Color color)
        {
            throw new NotImplementedException();
        }

        public double PolySegStation
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public void PolyPolyline(int weight, int color,
            Point3D[] vertexBuffer, int pointCount,
            int[] polyPoints, int polylineCount,
            int lineStyle)
        {
            throw new NotImplementedException();
        }

        public void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor,
            Point3D[] vertexBuffer, int pointCount, byte opacity)
        {
            throw new NotImplementedException();
        }

        public void Polygon(FillStyle pattern, int foregroundColor,
            int backgroundColor, Point3D[] vertexBuffer, int pointCount)
        {
            throw new NotImplementedException();
        }

        public void Polygon(int color, Point3D[] vertexBuffer, int pointCount)
        {
            throw new NotImplementedException();
        }

        public void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor,
            Point3D[] vertexBuffer, int pointCount,
            byte opacity, int stackingPriority)
        {
            throw new NotImplementedException();
        }

        public void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor,
            Point3D[] vertexBuffer, int pointCount, int stackingPriority)
        {
            throw new NotImplementedException();
        }

        public void Polygon(int color, Point3D[] vertexBuffer, int pointCount, int stackingPriority)
        {
            throw new NotImplementedException();
        }

        public void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor,
            Point3D[] vertexBuffer, int pointCount, byte opacity,
            int stackingPriority, int edgeWeight, int edgePattern)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stores the vertex run as one Polyline whose segments join each consecutive pair of
        /// points, then labels it, layers it and adds it as the three-point Arc does.
        /// </summary>
        public void Polyline(int lineWeight, int color,
            Point3D[] vertexBuffer, int pointCount,
            int lineStyle)
        {
            int i;
            Point3D start;
            Point3D end;
            Polyline pl = new Polyline(_doc, (IVCLPolyseg)null);
            // A color of -1 becomes ColorHelper.BlackColor. Any other int is read by
            // Color.FromArgb as a packed ARGB value; for example, 0xFF0000FF gives opaque blue.
            pl.SetColor((color == -1) ? Color.FromArgb(ColorHelper.BlackColor) : Color.FromArgb(color));
            // Only the first pointCount entries are read, and pointCount must not exceed the
            // buffer length. For a pointCount of 3, this adds segments 0-1 and 1-2. A pointCount
            // of 0 or 1 adds no segments, but an empty polyline is still stored.
            for (i = 1; i < pointCount; i++)
            {
                start = vertexBuffer[i - 1];
                end = vertexBuffer[i];

                // IsFlagged only ever turns on: once any endpoint has a NaN Z, it stays true for
                // the rest of the loop and on the stored polyline.
                pl.IsFlagged = pl.IsFlagged || double.IsNaN(start.Z) || double.IsNaN(end.Z);

                // Each segment gets its own new ShapePoint objects, so an interior vertex is
                // created twice, once as an end and once as the next start; a NaN Z is replaced
                // with NullZValue in both.
                SegmentBase seg = new SegmentBase(
                    new ShapePoint(_doc, start.X, start.Y, double.IsNaN(start.Z) ? NullZValue : start.Z, "", ""),
                    new ShapePoint(_doc, end.X, end.Y, double.IsNaN(end.Z) ? NullZValue : end.Z, "", ""));

                pl.AddSegment(seg);
            }

            // Label and layer follow the same rules as in the three-point Arc.
            if (_entity is IName)
            {
                pl.Label = (_entity as IName).Name;
            }

            if (pl.Label == XorCharTransform.Transform("", 62478))
            {
                pl.Label = String.Empty;
            }

            string layer = VCLProject.GetItemLayer(_entity, _layers);
            if (layer != null)
            {
                ShapeLayer plp = new ShapeLayer();
                plp.Title = layer;
                pl.Layer = plp;
            }

            _store.AddPolyline(pl);
        }

        /// <summary>
        /// Holds Normal until a caller sets another priority.
        /// </summary>
        public DisplayPriority Priority
        {
            get { return _displayPriority; }
            set { _displayPriority = value; }
        }

        public void Reset(uint entitySerial)
        {
            throw new NotImplementedException();
        }

        public void Reset(uint entitySerial, IViewEvents parent)
        {
            throw new NotImplementedException();
        }

        public void SketchUpFile(string path, Point3D origin, Vector3D scale, Vector3D rotation)
        {
            throw new NotImplementedException();
        }

        public bool ResolutionDependent
        {
            get { return _resolutionDependent; }
            set { _resolutionDependent = value; }
        }

        public void Spline(int weight, int color, int degree,
            Point3D[] controlPoints, double[] weights, double[] knots)
        {
            throw new NotImplementedException();
        }

        public void Spline(int weight, int color, Point3D[] vertexBuffer, int pointCount)
        {
            throw new NotImplementedException();
        }

        public void Spline(int weight, int color, BSpline spline)
        {
            throw new NotImplementedException();
        }

        public int StackingPriority
        {
            get { return _stackingPriority; }
            set { _stackingPriority = value; }
        }

        /// <summary>
        /// Determines whether this instance supports arcs.
        /// </summary>
        public bool SupportArcs
        {
            get { return true; }
        }

        /// <summary>
        /// Determines whether this instance supports splines.
        /// </summary>
        public bool SupportSplines
        {
            get { return false; }
        }

        /// <summary>
        /// Accepts every line style, including null, because the argument is not examined.
        /// </summary>
        public bool SupportsNativeLineStyle(IProjectLineStyle lineStyle)
        {
            return true;
        }

        public void Text(double height, double widthFactor, double obliqueAngle,
            int bold, int italic, int underline,
            string typeface, int color, double insertX, double insertY,
            double rotation, double diLength, string value)
        {
            Text(height, widthFactor, obliqueAngle, bold, italic, underline,
                typeface, color, insertX, insertY, double.NaN, rotation, diLength, value);
        }

        public void Text(double height, double widthFactor, double obliqueAngle, int bold, int italic, int underline,
            string typeface, int color, double insertX, double insertY, double insertZ,
            double rotation, double diLength, string value)
        {
        }

        /// <summary>
        /// Determines if this instance auto flips text so that it's
        /// mostly upright to the user.  This property is ignored if 
        /// Fixed Orientation is false.
        /// </summary>
        public bool TextAutoFlip
        {
            get { return _autoFlip; }
            set { _autoFlip = value; }
        }

        /// <summary>
        /// Determines if this instance's text is "pinned in place"
        /// meaning its orientation won't change based on the rotation
        /// or tilt of the parent's view.  
        /// </summary>
        public bool TextFixedOrientation
        {
            get { return _fixedOrientation; }
            set { _fixedOrientation = value; }
        }

        /// <summary>
        /// Starts as a default-constructed Point3D and changes only through this setter.
        /// </summary>
        public Point3D TextInsertionPoint
        {
            get { return _textInsertionPoint; }
            set {_textInsertionPoint = value;}
        }

        /// <summary>
        /// No per-view data is kept, so this always returns null.
        /// </summary>
        public object UniqueDataForView
        {
            get { return null; }
        }

        public double VerticalExaggerationFactor
        {
            get { return 1.0; }
        }

        public void Dispose()
        {
            // Don't need that, either.
        }

        /// <summary>
        /// Receives patch geometry for the control and drops it: every data method has an empty
        /// body. Only ShowNoShadows and TransparencyPercentage keep a value, and they hold false
        /// and 0 until set.
        /// </summary>
        public class VCLPatch : IPatch
        {
            private IShapeObjectStore _store;
            private bool _showNoShadows;
            private int _transpPerc;

            public VCLPatch(IShapeObjectStore store)
            {
                _store = store;
            }

            public void AddImageReference(PatchTexture texture)
            {
                // No need to implement
            }

            public void AddSegmentIndices(int rgbColor, int indexCount, ushort[] indices)
            {
                // Not needed
            }

            public void End()
            {
                // Not needed
            }

            public void SetAlignmentVertices(int vertexCount, FloatTriple[] alignmentVertices)
            {
                // Not needed
            }

            public void SetAlignmentVerticesPoint3D(int vertexCount, Point3D[] alignmentVertices)
            {
                // Not needed
            }

            public void SetSurfaceMaterial(uint materialEntity)
            {
                // Not needed
            }

            public void SetSurfaceNormals(int normalCount, FloatTriple[] surfaceNormals)
            {
                // Not needed
            }

            public void SetTriangleIndices(int rgbColor, int indexCount, ushort[] indices)
            {
                // Not needed
            }

            public void SetVertexElevations(int vertexCount, float[] elevations)
            {
                // Not needed
            }

            public void SetVertices(int vertexCount, FloatTriple[] vertices)
            {
                // Not needed
            }

            public void SetVerticesPoint3D(int vertexCount, Point3D[] vertices)
            {
                // Not needed
            }

            public bool ShowNoShadows
            {
                get { return _showNoShadows; }
                set { _showNoShadows = value; }
            }

            public void TentativeDisplaySettings(int displayPointCloud,
                TriangleRenderingMethod displayTriangles)
            {
                // Not needed
            }

            /// <summary>
            /// Independent of BagSurface.TransparencyPercentage; setting one does not change the
            /// other.
            /// </summary>
            public int TransparencyPercentage
            {
                get { return _transpPerc; }
                set { _transpPerc = value; }
            }
        }

        /// <summary>
        /// Surface object handed out by Surface(). It keeps FaceDisplacement and
        /// TransparencyPercentage, both 0 until set, ignores all surface data calls, and returns
        /// the patch it was built with.
        /// </summary>
        public class BagSurface : ISurface
        {
            private IPatch _patch;
            private int _faceDisplace;
            private int _transpPerc;

            public BagSurface(IPatch patch)
            {
                _patch = patch;
            }

            public int FaceDisplacement
            {
                get { return _faceDisplace; }
                set { _faceDisplace = value; }
            }

            public int TransparencyPercentage
            {
                get { return _transpPerc; }
                set { _transpPerc = value; }
            }

            public void AddClippingBoundary(Point3D[] boundary)
            {
                // Not needed
            }

            public void AddSurfaceMaterial(uint serialNumber, string imageFile,
                double horizontalSize, double verticalSize)
            {
                // Not needed
            }

            public void AddTransform(Matrix4D matrix)
            {
                // Not needed
            }

            public void DisplayProperties(ColoringMethod colorMethod,
                TriangleRenderingMethod triangleRenderMethod, bool triangleEdges, bool triangleBackfaces,
                bool vertices, int numElev, double[] elevMap, Color[] elevColorMap, bool contourSmoothFill)
            {
                // Not needed
            }

            public void End()
            {
                // Not needed
            }

            /// <summary>
            /// Returns the patch given at construction, which for a VCLBagControl is its own
            /// VCLPatch.
            /// </summary>
            public IPatch Patch()
            {
                return _patch;
            }
        }

    }

    /// <summary>
    /// Implementation of IVCLProfileView for hosting in VCL
    /// </summary>
    public class VCLProfileView : Brimeto.SCS900.Framework.Data.IVCLProfileView
    {
        /// <summary>
        /// The wrapped view; every member calls straight into it, so a null view makes each member
        /// throw a NullReferenceException.
        /// </summary>
        private Brimeto.Vce.Alignment.ProfileView actualView;

        public VCLProfileView(Brimeto.Vce.Alignment.ProfileView profileView)
        {
            actualView = profileView;
        }

        /// <summary>
        /// Computes a polyseg from the wrapped view on every call and wraps it in a new VCLPolySeg;
        /// a null result stays null rather than becoming a wrapper.
        /// </summary>
        public Brimeto.SCS900.Framework.Data.IVCLPolyseg ComputePolySeg()
        {
            Brimeto.Vce.Geometry.PolySeg.PolySeg polyseg = actualView.ComputePolySeg();
            if (polyseg != null)
            {
                return new VCLPolySeg(polyseg);
            }
            return null;
        }

        /// <summary>
        /// Each read builds a new VCLHorizontalAlignment, so two reads give different wrapper
        /// objects; the underlying property is read twice per call, once for the null test and once
        /// to wrap.
        /// </summary>
        public Brimeto.SCS900.Framework.Data.IVCLHorizontalAlignment HorizontalAlignment
        {
            get
            {
                if (actualView.HorizontalAlignment != null)
                {
                    return new VCLHorizontalAlignment(actualView.HorizontalAlignment);
                }
                else
                {
                    return null;
                }
            }
        }

    }
}

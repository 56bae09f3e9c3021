// Stand-in for the office program's drawing interfaces (Brimeto.Vce.Graphics). Not the real one:
// only the members that the project's code uses, written from its callers.
// IBagControl leaves out VCLBagControl's three members that take System.Drawing.Image or DashStyle
// (System.Drawing.Common is not referenced by the stand-ins; nothing calls those members).
using System.Collections.Generic;
using System.Drawing;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.SurveyCAD;

namespace Brimeto.Vce.Graphics
{
    public enum ColoringMethod
    {
    }

    public enum TriangleRenderingMethod
    {
    }

    public enum FillStyle
    {
    }

    public enum GraphicMarkerTypes
    {
    }

    public enum DisplayPriority
    {
        Normal = 0,
    }

    public enum GraphicsCacheArchitecture
    {
        CallbackInterface = 0,
    }

    public enum StateOfBuild
    {
        Complete = 0,
    }

    public enum GraphicCacheType
    {
        DisplayMedium = 0,
    }

    public enum TextJustification
    {
        BottomLeft = 0,
    }

    public struct FloatTriple
    {
        public float X;
        public float Y;
        public float Z;
    }

    /// <summary>A 4x4 transformation matrix; a new one is the identity.</summary>
    public class Matrix4D
    {
        public Matrix4D()
        {
            Elements = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                Elements[i, i] = 1.0;
            }
        }

        public double[,] Elements { get; }
    }

    public class BSpline
    {
    }

    public class PatchTexture
    {
    }

    public interface IRaptorSurface
    {
    }

    public interface IViewEvents
    {
    }

    public interface IPatch
    {
        bool ShowNoShadows { get; set; }

        int TransparencyPercentage { get; set; }

        void AddImageReference(PatchTexture texture);

        void AddSegmentIndices(int rgbColor, int indexCount, ushort[] indices);

        void End();

        void SetAlignmentVertices(int vertexCount, FloatTriple[] alignmentVertices);

        void SetAlignmentVerticesPoint3D(int vertexCount, Point3D[] alignmentVertices);

        void SetSurfaceMaterial(uint materialEntity);

        void SetSurfaceNormals(int normalCount, FloatTriple[] surfaceNormals);

        void SetTriangleIndices(int rgbColor, int indexCount, ushort[] indices);

        void SetVertexElevations(int vertexCount, float[] elevations);

        void SetVertices(int vertexCount, FloatTriple[] vertices);

        void SetVerticesPoint3D(int vertexCount, Point3D[] vertices);

        void TentativeDisplaySettings(int displayPointCloud, TriangleRenderingMethod displayTriangles);
    }

    public interface ISurface
    {
        int FaceDisplacement { get; set; }

        int TransparencyPercentage { get; set; }

        void AddClippingBoundary(Point3D[] boundary);

        void AddSurfaceMaterial(uint serialNumber, string imageFile, double horizontalSize, double verticalSize);

        void AddTransform(Matrix4D matrix);

        void DisplayProperties(ColoringMethod colorMethod, TriangleRenderingMethod triangleRenderMethod, bool triangleEdges, bool triangleBackfaces,
            bool vertices, int numElev, double[] elevMap, Color[] elevColorMap, bool contourSmoothFill);

        void End();

        IPatch Patch();
    }

    /// <summary>The drawing sink that items draw themselves into (coordinates in world units, colours as ARGB).</summary>
    public interface IBagControl
    {
        GraphicsCacheArchitecture Architecture { get; }

        StateOfBuild BuildState { get; }

        GraphicCacheType CacheType { get; }

        double PolySegStation { get; set; }

        DisplayPriority Priority { get; set; }

        bool ResolutionDependent { get; set; }

        int StackingPriority { get; set; }

        bool SupportArcs { get; }

        bool SupportSplines { get; }

        bool TextAutoFlip { get; set; }

        bool TextFixedOrientation { get; set; }

        Point3D TextInsertionPoint { get; set; }

        object UniqueDataForView { get; }

        double VerticalExaggerationFactor { get; }

        void AddSurfaceMaterial(uint serialNumber, string imageFile, double horizontalSize, double verticalSize);

        void Arc(int weight, int color, Point3D startPoint, Point3D middlePoint, Point3D endPoint);

        void Arc(int weight, int color, Point3D centerPoint, double radius, double startAngle, double endAngle);

        void Begin(Matrix4D transform);

        void Begin();

        void DeviceSpace(Point3D origin);

        void DisplayProperties(ColoringMethod colorMethod, TriangleRenderingMethod triangleRenderMethod, bool triangleEdges, bool triangleBackfaces,
            bool vertices, int numElev, double[] elevMap, Color[] elevColorMap, bool contourSmoothFill);

        void End();

        void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, Color color, string label, Color labelColor,
            double rotation, TextJustification justification, double scale);

        void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, Color color, string label, Color labelColor,
            double rotation, TextJustification justification);

        void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, Color color, string label, Color labelColor, double scale);

        void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, Color color, string label, Color labelColor);

        void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, string label, Color labelColor, double scale);

        void IndependentMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, string label, Color labelColor);

        void IndependentLineMarker(double insertX, double insertY, double insertZ, GraphicMarkerTypes type, Color color, string label, Color labelColor,
            double rotation, TextJustification justification);

        void MergeLinesSegments();

        void Mesh(Point3D origin, short width, short height, double separation, float[,] elevations);

        void ModelSpace();

        double ModelUnitsPerPixel();

        IPatch Patch();

        void RaptorSurface(IRaptorSurface raptorSurface);

        ISurface Surface();

        void PointCloud(Vector3D coordinateOffset, float[] vertexCoordinates, List<KeyValuePair<uint, uint>> serialMap, Color color);

        void PolyPolyline(int weight, int color, Point3D[] vertexBuffer, int pointCount, int[] polyPoints, int polylineCount, int lineStyle);

        void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor, Point3D[] vertexBuffer, int pointCount, byte opacity);

        void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor, Point3D[] vertexBuffer, int pointCount);

        void Polygon(int color, Point3D[] vertexBuffer, int pointCount);

        void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor, Point3D[] vertexBuffer, int pointCount, byte opacity, int stackingPriority);

        void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor, Point3D[] vertexBuffer, int pointCount, int stackingPriority);

        void Polygon(int color, Point3D[] vertexBuffer, int pointCount, int stackingPriority);

        void Polygon(FillStyle pattern, int foregroundColor, int backgroundColor, Point3D[] vertexBuffer, int pointCount, byte opacity,
            int stackingPriority, int edgeWeight, int edgePattern);

        void Polyline(int lineWeight, int color, Point3D[] vertexBuffer, int pointCount, int lineStyle);

        void Reset(uint entitySerial);

        void Reset(uint entitySerial, IViewEvents parent);

        void SketchUpFile(string path, Point3D origin, Vector3D scale, Vector3D rotation);

        void Spline(int weight, int color, int degree, Point3D[] controlPoints, double[] weights, double[] knots);

        void Spline(int weight, int color, Point3D[] vertexBuffer, int pointCount);

        void Spline(int weight, int color, BSpline spline);

        bool SupportsNativeLineStyle(IProjectLineStyle lineStyle);

        void Text(double height, double widthFactor, double obliqueAngle, int bold, int italic, int underline, string typeface, int color,
            double insertX, double insertY, double rotation, double diLength, string value);

        void Text(double height, double widthFactor, double obliqueAngle, int bold, int italic, int underline, string typeface, int color,
            double insertX, double insertY, double insertZ, double rotation, double diLength, string value);
    }
}

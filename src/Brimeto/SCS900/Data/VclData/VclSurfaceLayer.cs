/*
 * Builds a triangulated surface on a Model3D by collecting vertices and breaklines into a batch
 * builder inside a transaction, then reads the resulting triangles back. Callers must run
 * StartPopulate first, because it opens the transaction and the batch builder. They then add an
 * optional boundary, vertices and breaklines, and end with FinishPopulate, which triangulates and
 * commits. Between those calls two parallel lists cache every point handed to the builder, so
 * nearby points can reuse an existing vertex id. Once a boundary is set, points outside it are
 * rejected with Int32.MinValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Gem;
using Brimeto.Notelib;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.Vce.Core;
using Brimeto.Vce.Core.Components;
using Brimeto.SCS900.Framework;
using Brimeto.Vce.Geometry;

namespace Brimeto.SCS900.Data.VclData
{
    public class VclSurfaceLayer
    {
        /// <summary>
        /// The surface being built; its name and triangles are read and written through this
        /// object.
        /// </summary>
        private Model3D m_surface;

        /// <summary>
        /// m_points and m_vertexIds are kept in step: the point at index i was given the builder id
        /// at index i, which GetVertex relies on when it finds a match.
        /// </summary>
        private List<Point3D> m_points = new List<Point3D>();
        private List<int> m_vertexIds = new List<int>();
        /// <summary>
        /// Exists only between StartPopulate and FinishPopulate; it is null before the first
        /// StartPopulate and after FinishPopulate.
        /// </summary>
        private GemBatchBuilder m_batch;

        private Project m_project;
        private SCS900Polyline m_boundary;
        private TransactMethodCall m_tmc;
        /// <summary>
        /// Fetched from the project on every access rather than cached, so the project must be set
        /// before this is read.
        /// </summary>
        private WorldView m_worldView
        {
            get
            { return (WorldView)m_project.GetMemberContainer(MandatoryContainers.WorldView); }
        }

        public Model3D Surface
        { get { return m_surface;} }

        /// <summary>
        /// Marks the start of an undoable create command, clears the vertex cache and gets a fresh
        /// batch builder. Any vertex or breakline call made before this has no builder to use.
        /// </summary>
        public void StartPopulate()
        {
            m_project.TransactionManager.AddBeginMark(CommandGranularity.GcCreate,"Adding Surface Layer");
            //Clear the saved data
            m_points.Clear();
            m_vertexIds.Clear();
            //Start the subtransaction
            m_tmc = new TransactMethodCall(m_project.TransactionCollector);
            //Get the builder
            m_batch = m_surface.GetGemBatchBuilder();
            // Clearing the boundary here lets the next SetBoundary add its own nodes without
            // testing them against an old boundary.
            m_boundary = null;
        }

        public void FinishPopulate()
        { 
            // Triangulation runs before the builder commits so that the committed surface holds
            // the triangles. The subtransaction commits before the end mark, which closes the
            // command opened in StartPopulate.
            m_batch.Construction();
            
            m_batch.Commit();
            m_tmc.Commit();
            m_project.TransactionManager.AddEndMark(CommandGranularity.GcCreate);
            m_boundary = null;
            m_vertexIds.Clear();
            m_points.Clear();
            m_batch = null;
        }

        public VclSurfaceLayer(string layerName,Model3D surface,Project project)
        {
            m_surface = surface;
            // The project is assigned before the name is made unique, because m_worldView reads
            // it.
            m_project = project;
            // GetUniqueName gets the world view, so a clash with other models can change the
            // requested name.
            m_surface.Name = Model3D.GetUniqueName(layerName,surface, m_worldView);
        }
        public void SetLayerName(string layerName)
        {
            m_surface.Name = Model3D.GetUniqueName(layerName, m_surface, m_worldView);
        }

        /// <summary>
        /// Turns each polyline node into a vertex and links neighbours with breaklines. The ring is
        /// closed back to the first node when the ends differ, and later points are then clipped to
        /// the polyline.
        /// </summary>
        public void SetBoundary(SCS900Polyline boundary)
        {
            Int32 lastBv = -1;
            Int32 firstBv = -1;
            NLLocation lastLoc = null, firstLoc = null;

            //Create the breaklines need to create the boundary geometry
            foreach(NLLocation loc in boundary.GetNodes())
            {
                // m_boundary is still null at this point, so boundary nodes go through the
                // matching in GetVertex but are never rejected as lying outside.
                Int32 thisBv = GetVertex(loc.x, loc.y, loc.z);

                if(firstLoc==null)
                {
                    firstLoc=loc;
                    firstBv=thisBv;
                }

                if(lastLoc!=null)
                    m_batch.AddBreakline(1, lastBv, thisBv);
                lastLoc = loc;
                lastBv = thisBv;
            }

            //Close the boundary so they meet in the end too
            if (lastLoc.Inverse(firstLoc) >= 0.0001)
                m_batch.AddBreakline(1, lastBv, firstBv);

            m_boundary = boundary;
        }

        /// <summary>
        /// Unlike GetVertex, this never looks for an existing nearby point, so duplicate positions
        /// get separate builder ids.
        /// </summary>
        public Int32 AddVertex(double x, double y, double z)
        {
            if (m_boundary != null)
            {
                if (!m_boundary.IsPointInside(new NLLocation(x, y, z)))
                { return Int32.MinValue; }
            }

            Point3D point = new Point3D(x, y, z);
            m_points.Add(point);
            Int32 vertexId = m_batch.AddVertex(ref point);

            m_vertexIds.Add(vertexId);

            return vertexId;
        }

        /// <summary>
        /// Looks for a cached point within 0.0001 in plan and returns its id. Otherwise it creates
        /// a new vertex. For example, with (10, 20, 5) cached, a call with (10.00005, 20, 7)
        /// returns the cached id, and the elevation 7 is dropped.
        /// </summary>
        public Int32 GetVertex(double x, double y, double z)
        {
            if (m_boundary != null)
            {
                if (!m_boundary.IsPointInside(new NLLocation(x, y, z)))
                { return Int32.MinValue; }
            }

            int index=0;
            int vertexId=Int32.MinValue;

            foreach (Point3D p in m_points)
            {
                // Only X and Y count toward the distance, so points stacked at different
                // elevations merge into one vertex. The search checks each cached point in turn.
                double distance = Math.Sqrt(((p.X - x)*(p.X - x) + (p.Y - y)*(p.Y - y)));
                if (distance <= 0.0001)
                    return m_vertexIds[index];
                index++;
            }

            //Create a new vertex
            Point3D newPoint = new Point3D(x,y,z);
            vertexId = m_batch.AddVertex(ref newPoint);

            m_points.Add(newPoint);
            m_vertexIds.Add(vertexId);

            return vertexId;
        }

        /// <summary>
        /// Both ends are resolved before either is checked. If only the second end lies outside the
        /// boundary, the first end's vertex is still created, and false is returned.
        /// </summary>
        public bool AddBreakLine(double x, double y, double z,double x1,double y1,double z1)
        {
            Int32 v1index = GetVertex(x, y, z);
            Int32 v2index = GetVertex(x1, y1, z1);
            if (v1index == Int32.MinValue)
                return false;

            if (v2index == Int32.MinValue)
                return false;

            return m_batch.AddBreakline(1, v1index, v2index);
        }

        public Int32 GetTriangleCount()
        { return m_surface.NumberOfTriangles; }

        /// <summary>
        /// Reads the three corners of one committed triangle by index, in corner order 0, 1 and 2.
        /// The vertex ids come back too but are not kept.
        /// </summary>
        public VclSurfaceTriangle GetTriangle(Int32 index)
        {
            VclSurfaceTriangle surfaceTriangle = new VclSurfaceTriangle();
            Int32 first;
            Int32 second;
            Int32 third;
            Point3D location;

            surfaceTriangle.v1 = NLLocation.GetInvalidLoc();
            m_surface.GetTriangleVertex(index, 0, out first, out location);
            surfaceTriangle.v1=new NLLocation(location.X, location.Y, location.Z);
            
            surfaceTriangle.v2 = NLLocation.GetInvalidLoc();
            m_surface.GetTriangleVertex(index, 1, out second, out location);
            surfaceTriangle.v2 = new NLLocation(location.X, location.Y, location.Z);

            surfaceTriangle.v3 = NLLocation.GetInvalidLoc();
            m_surface.GetTriangleVertex(index, 2, out third, out location);
            surfaceTriangle.v3 = new NLLocation(location.X, location.Y, location.Z);

            return surfaceTriangle;
        }

        /// <summary>
        /// Runs lazily, and NumberOfTriangles is read again on each pass of the loop.
        /// </summary>
        public IEnumerable<VclSurfaceTriangle> GetTriangles()
        {
            VclSurfaceTriangle surfaceTriangle = new VclSurfaceTriangle();
            Int32 first;
            Int32 second;
            Int32 third;
            Point3D location;

            for (int index = 0; index < m_surface.NumberOfTriangles; index++)
            {
                surfaceTriangle.v1 = NLLocation.GetInvalidLoc();
                m_surface.GetTriangleVertex(index, 0, out first, out location);
                surfaceTriangle.v1 = new NLLocation(location.X, location.Y, location.Z);

                surfaceTriangle.v2 = NLLocation.GetInvalidLoc();
                m_surface.GetTriangleVertex(index, 1, out second, out location);
                surfaceTriangle.v2 = new NLLocation(location.X, location.Y, location.Z);

                surfaceTriangle.v3 = NLLocation.GetInvalidLoc();
                m_surface.GetTriangleVertex(index, 2, out third, out location);
                surfaceTriangle.v3 = new NLLocation(location.X, location.Y, location.Z);
                
                // The struct is returned by value, so reusing the same local for the next triangle
                // does not change triangles already yielded.
                yield return surfaceTriangle;
            }
        }
    }

    /// <summary>
    /// The three corners of a triangle of a surface layer.
    /// </summary>
    public struct VclSurfaceTriangle
    {
        public NLLocation v1;
        public NLLocation v2;
        public NLLocation v3;
    }
}

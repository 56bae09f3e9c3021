using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;
using Brimeto.Vce.Data.SCS.Utilities;
using Brimeto.Vce.Data;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data.SCS;
using Brimeto.Vce.Utility;
using Brimeto.SCS900.Data.VclData;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Implementation of the IGCVclDocument interface
    /// </summary>
    public class VclDocument : IGCVclDocument
    {
        #region Construction
        public VclDocument(IVCLServer server)
        {
            s_Server = server;  // this is a shared parameter
            m_bFileOpen = false;
        }  
        #endregion  Construction

        #region IGCVclDocument Members
        /// <summary>
        /// Highest level of document that specifies overall type of data it contains
        /// </summary>
        public GCDocumentType DocumentType
        {
            get { return GCDocumentType.GCDocType_VCL; }
        }

        public bool IsReadOnly()
        {
            return true;
        }

        /// <summary>
        /// The opened VCL project
        /// </summary>
        public IVCLProject Project
        {
            get { return m_Project; }
        }

        /// <summary>
        /// Whether the document file is open
        /// </summary>
        public bool IsFileOpen
        {
            get { return m_bFileOpen; }
        }

        /// <summary>
        /// Open a VCL document
        /// </summary>
        /// <param name="fileName">File to be opened</param>
        /// <param name="readOnly">VCL doc is always read-only true</param>
        /// <returns></returns>
        public bool OpenDocument(string fileName, bool readOnly)
        {
            m_sFileName = fileName;

            // Computes m_Project
            m_Project = s_Server.Open(m_sFileName, false);  // false = open read/write

            m_bFileOpen = (m_Project != null);

            return m_bFileOpen;
        }

        /// <summary>
        /// Close the VCL document.
        /// </summary>
        /// <returns></returns>
        public bool CloseDocument()
        {
            IVCLProject project = m_Project;

            if (project != null)
            {
                s_Server.Close(project);
                m_Project = null;
            }


            m_bFileOpen = false;
            return true;
        }

        /// <summary>
        /// Loads the shape objects
        /// </summary>
        /// <returns></returns>
        public bool LoadShapeObjects(IShapeObjectStore store, IGCUIFactory uiFactory)
        {
                                    
            try
            {
                if (m_Project != null)
                {
                    m_Project.Refresh(this, store);
                }
            }
            catch (System.OutOfMemoryException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {

                if (uiFactory != null)
                {
                    uiFactory.ShowErrorMessage(NLSmartString.FromFixedText(ex.Message));
                }
                return false;
            }

            return true;
        }
        /// <summary>
        /// Gets the minimum and maximum elevation values for the Design Viewer
        /// </summary>
        /// <param name="dMinElev"></param>
        /// <param name="dMaxElev"></param>
        public void GetMinMaxElev(ref double dMinElev, ref double dMaxElev)
        {
            dMinElev = m_dMinElevation;
            dMaxElev = m_dMaxElevation;
        }

        /// <summary>
        /// Determines if a specified line is the centerline of the VCL alignment
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public IGCAlignment GetRoadAlignmentFromLine(IGCPolyline line)
        {
            if (line == null)
            {
                return null;
            }

            // Cast to a VCL polyline 
            CorridorPolyline vclPolyline = line as CorridorPolyline;
            if (vclPolyline == null)
            {
                return null;
            }

            RoadAlignment alignment = new RoadAlignment(this);
            if (!alignment.Open(vclPolyline))
            {
                return null;
            }

            return alignment;
        }
        /// <summary>
        /// Gets the current active road alignment for the document
        /// </summary>
        /// <returns></returns>
        public IGCAlignment GetActiveRoadAlignment()
        {
            return m_Alignment;
        }
        /// <summary>
        /// Sets the active road alignment for the document
        /// </summary>
        /// <returns>Returns the alignment</returns>
        public IGCAlignment SetActiveRoadAlignment(IGCPolyline line, bool bShouldShowXSections)
        {
            if (line == null)
            {
                // Clear anything that may have been read in previously by this function
                if (m_Alignment != null)
                {
                    if (m_Alignment.HasRoadwayObject)
                    {
                        m_Alignment.Close();
                    }
                }
                m_Alignment = null;

                return null;
            }

            CorridorPolyline vclPolyline = line as CorridorPolyline;
            if (vclPolyline == null)
            {
                return null;
            }

            CloseActiveRoadAlignment();

            // Create the new alignment
            m_Alignment = new RoadAlignment(this);
            if (!m_Alignment.Open(vclPolyline))
            {
                // Clear anything that may have been read in previously by this function
                m_Alignment = null;
                return null;
            }

            // Read the alignment
            m_Alignment.BuildCrossSections();

            return m_Alignment;
        }

        /// <summary>
        /// Closes the active road alignment
        /// </summary>
        public void CloseActiveRoadAlignment()
        {
            // Do nothing if no active road alignment
            if ((m_Alignment == null) || (m_Alignment.HasRoadwayObject == false))
            {
                return;
            }

            m_Alignment.Close();
        }

        /// <summary>
        /// Gets the XSections of the alignment
        /// </summary>
        public List<SCS900Polyline> GetAlignmentXSections()
        {
            if (m_Alignment == null)
            {
                return null;
            }

            List<SCS900Polyline> alignmentXSections = new List<SCS900Polyline>();

            SectionCollection crossSections = m_Alignment.CrossSections;
            if (crossSections == null)
            {
                return null;
            }

            // For each station or zline
            for (int iAlignment = 0; iAlignment < m_Alignment.CrossSections.SectionCount; iAlignment++)
            {
                // For each design polyline
                for (int iCurrentSection = 0; iCurrentSection < m_Alignment.CrossSections.GetSection(iAlignment).ElementCount; iCurrentSection++)
                {
                    // Create an SCS900 polyline
                    SCS900Polyline scs900Section = new SCS900Polyline();

                    // For each segment
                    for (int i = 0; i < m_Alignment.CrossSections.GetSection(iAlignment).GetElement(iCurrentSection).SegmentCount; i++)
                    {
                        // Get the segment
                        IGCSegment vce8Segment = m_Alignment.CrossSections.GetSection(iAlignment).GetElement(iCurrentSection).GetSegment(i);

                        // Only add segments that have both valid points (ie both of these points are valid)
                        if (vce8Segment.Point1.IsVisible() && vce8Segment.Point2.IsVisible())
                        {
                            scs900Section.AddSegment(new NLLineSegment(vce8Segment.Point1.Location, vce8Segment.Point2.Location, false, 0.0, 0.0));
                        }
                    }

                    // Add the vce8 section to the list
                    alignmentXSections.Add(scs900Section);
                }
            }
            
            return alignmentXSections;
        }

        /// <summary>
        /// Gets the internal VCL object
        /// </summary>
        /// <returns></returns>
        public object GetInternalObject()
        {
            return this;
        }


        /// <summary>
        /// CreatePoint
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public IGCPoint CreatePoint(NLLocation location)
        {
            return null;
        }
        /// <summary>
        /// CreateLineSegment
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <param name="bSaveToFile"></param>
        /// <returns></returns>
        public IGCLineSegment CreateLineSegment(IGCPolyline polyline, IGCPoint pt1,
            IGCPoint pt2, bool bSaveToFile)
        {
            return null;
        }

        /// <summary>
        /// DeletePoint
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool DeletePoint(IGCPoint point)
        {
            return false;
        }

        /// <summary>
        /// Save only header information after creation or update of polyline
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public bool SavePolyline(IGCPolyline polyline, bool bSaveHeaderOnly)
        {
            return false;
        }

        /// <summary>
        /// Save header and child data.
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public bool AddPolyline(IGCPolyline polyline)
        {
            return false;
        }
        /// <summary>
        /// SavePoint
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool SavePoint(IGCPoint point)
        {
            return false;
        }

        /// <summary>
        /// Create new polyline.
        /// </summary>
        /// <returns></returns>
        public IGCPolyline CreatePolyline()
        {
            return null;
        }

        /// <summary>
        /// DeletePolyline
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public bool DeletePolyline(IGCPolyline polyline)
        {
            return false;
        }
        /// <summary>
        /// SetAttributeValue
        /// </summary>
        /// <param name="shapeObj"></param>
        /// <param name="attribute"></param>
        /// <param name="attrObj"></param>
        /// <returns></returns>
        public bool SetAttributeValue(IGCShapeObject shapeObj,
            ShapeAttribute attribute, Object attrObj)
        {
            return false;
        }

        /// <summary>
        /// CreateAttributeMap
        /// </summary>
        /// <param name="shapeObj"></param>
        /// <returns></returns>
        public IShapeAttributeMap CreateAttributeMap(IGCShapeObject shapeObj)
        {
            return null;
        }

        /// <summary>
        /// SetAttributeValues
        /// </summary>
        /// <param name="shapeObj"></param>
        /// <param name="attrMap"></param>
        /// <returns></returns>
        public bool SetAttributeValues(IGCShapeObject shapeObj, IShapeAttributeMap attrMap)
        {
            return false;
        }
        /// <summary>
        /// Remove an attribute for a shape object,
        /// </summary>
        /// <param name="shapeObj"></param>
        /// <returns></returns>
        public bool RemoveAttribute(
            IGCShapeObject shapeObj,
            ShapeAttribute attribute)
        {
            return false;
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Offsets a corridor section within the cross section plane by the given distance
        /// </summary>
        internal CorridorSection BuildCorridorSection(double dDirection, CorridorSection plan, IXSectionPlane xSectionPlane)
        {
            // If there are not enough points, then there is nothing to return
            IVCLCorridor corr = plan.Corridor;
            if (corr == null || plan.PointCount < 2)
                return null;

            CorridorSection returnValue = null;
            IVCLPolyseg pp = s_Server.CreatePolySeg();

            IVCLNode prevNode = null;

            // Convert each map point to an xsection node
            for (int jj = 0; jj < plan.PointCount; jj++)
            {
                NLLocation xsectionLocation;

                xSectionPlane.MapPointOntoXSection(plan.GetPoint(jj).Location, out xsectionLocation);

                IVCLNode newNode = s_Server.CreateNode(xsectionLocation.x, xsectionLocation.y);
                // Assign the index (helps with overlays)
                newNode.Index = jj;
                pp.Insert(prevNode, newNode);
                prevNode = newNode;
            }

            IVCLPolyseg outts = null;
            if (!pp.Offset(dDirection < 0.0 ? VCLSide.VCLSide_Left : VCLSide.VCLSide_Right, dDirection, out outts))
                return returnValue;

            // Convert back to a map point
            for (int jj = 0; jj < outts.NumberOfNodes; jj++)
            {
                IVCLNode curnode = outts.GetNode(jj);
                HiddenPoint origPoint = plan.GetPoint(curnode.Index) as HiddenPoint;                                        

                NLLocation mapLocation;

                xSectionPlane.MapXSectionPtOntoMap(new NLLocation(curnode.Point.X, curnode.Point.Y), out mapLocation);

                HiddenPoint mapPoint = new HiddenPoint(this, mapLocation, origPoint.Name,
                    origPoint.Size, !origPoint.IsVisible());

                if (returnValue == null)
                    returnValue = new CorridorSection(this, plan.Corridor, mapPoint);
                else
                    returnValue.AppendSegment(mapPoint);
            }

            return returnValue;
        }

        public bool GetDesignExtents(out NLExtents extent)
        {
            extent = null;
            return false;
        }

        public bool GetDesignBoundary(List<NLLocation> boundary)
        {
            return false;
        }


        /// <summary>
        /// Gets the grade (elevation) of the surface at the given X/Y, if there is a surface at that point. Otherwise default returned
        /// </summary>
        /// <param name="location"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool  GetGradeFromSurface(NLLocation location, out double grade)
        {
            grade = -9.99e+27;
            return false;
        }
        /// <summary>
        /// Gets the count of the number of vertexes in the collection
        /// </summary>
        /// <returns></returns>
        public int GetVertexCount()
        {
            return 0;
        }
        /// <summary>
        /// Gets the count of the number of triangles in the collection
        /// </summary>
        /// <returns></returns>
        public int GetTriangleCount()
        {
            return 0;
        }
        /// <summary>
        /// Gets the locations for a specified triangle
        /// </summary>
        /// <param name="iTriangle"></param>
        /// <param name="loc1"></param>
        /// <param name="loc2"></param>
        /// <param name="loc3"></param>
        public void GetTriangleVertexes(int  iTriangle, out NLLocation loc1, out NLLocation loc2, out NLLocation loc3, 
            out int iVertex1, out int iVertex2, out int iVertex3)
        {
            loc1 = NLLocation.GetInvalidLoc();
            loc2 = NLLocation.GetInvalidLoc();
            loc3 = NLLocation.GetInvalidLoc();
            iVertex1 = iVertex2 = iVertex3 = 0;
        }
        /// <summary>
        /// Gets the indexes in the locations array that make up the triangle adjacent to the specified triangle
        /// </summary>
        /// <param name="iTriangle"></param>
        /// <param name="iTriangleAdjacent1"></param>
        /// <param name="iTriangleAdjacent2"></param>
        /// <param name="iTriangleAdjacent3"></param>
        public void GetTriangleAdjacent(int iTriangle, out int iTriangleAdjacent1, out int iTriangleAdjacent2, out int iTriangleAdjacent3)
        {
            iTriangleAdjacent1 = iTriangleAdjacent2 = iTriangleAdjacent3 = -1;
        }
        /// <summary>
        /// Determines if this document contains road design data
        /// </summary>
        /// <returns></returns>
        public bool IsRoad()
        {
            return false;
        }

        /// <summary>
        /// Get the inspection criteria collection by name.
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        private Brimeto.Vce.Utility.InspectionCriteriaCollection GetInspectionCriteriaCollectionByName(string criteria)
        {
            if (m_Project == null)
            {
                return null;
            }

            VCLProject vclProject = m_Project as VCLProject;

            Brimeto.Vce.Utility.InspectionCollection inspectionCollections = Brimeto.Vce.Utility.InspectionCollection.ProvideInspectionCollection(vclProject.Project);//look for insep design in project object

            Brimeto.Vce.Utility.InspectionCriteriaCollection returnValue = (from criteriaCollection in inspectionCollections.OfType<Brimeto.Vce.Utility.InspectionCriteriaCollection>() where criteriaCollection.Name == criteria select criteriaCollection).FirstOrDefault();

            return returnValue;
        }


        /// <summary>
        /// Get the inspection criteria collection by guid.
        /// </summary>
        /// <param name="systemID"></param>
        /// <returns></returns>
        private Brimeto.Vce.Utility.InspectionCriteriaCollection GetInspectionCriteriaCollectionByGuid(Guid systemID)
        {
            if (m_Project == null)
            {
                return null;
            }

            VCLProject vclProject = m_Project as VCLProject;

            Brimeto.Vce.Utility.InspectionCollection inspectionCollections = Brimeto.Vce.Utility.InspectionCollection.ProvideInspectionCollection(vclProject.Project);//look for insep design in project object

            Brimeto.Vce.Utility.InspectionCriteriaCollection returnValue = (from criteriaCollection in inspectionCollections.OfType<Brimeto.Vce.Utility.InspectionCriteriaCollection>() where criteriaCollection.Guid == systemID select criteriaCollection).FirstOrDefault();

            return returnValue;
        }

        /// <summary>
        /// Create IGCInspectionDesignCriteria collection
        /// </summary>
        /// <param name="collectionName"></param>
        /// <param name="utline"></param>
        /// <returns></returns>
        public IEnumerable<IGCInspectionDesignCriterion> GetInpsectionCollection(string collectionName, IGCUtilityLinePolyline utline)
        {
            //Cast to a utility line polyline
            UtilityLinePolyline vclUtilityLinePolyline = utline as UtilityLinePolyline;

            if (vclUtilityLinePolyline == null)
            {
                ApplicationLoggerHolder.Logger.Log(LoggingLevels.Error, "Could not access Brimeto unmanaged dll or DesTerPro as parent criteria from IGC Library");
                return null;
            }

            //get the inspection criteria using string name eg PROJECT(PPD) and "cross slope".
            Brimeto.Vce.Utility.InspectionCriteriaCollection inspectionCriteriaCollection = GetInspectionCriteriaCollectionByName(collectionName);
            
            //Get the inspection criterions and convert to the new class
            List<IGCInspectionDesignCriterion> surfaceinspections = new List<IGCInspectionDesignCriterion>();

            if (inspectionCriteriaCollection != null)
            {
                if (inspectionCriteriaCollection.Count > 0)
                {
                    //Loop trough all inspection criteria of that collection
                    foreach (Brimeto.Vce.Utility.InspectionCriteria criteria in inspectionCriteriaCollection)
                    {
                        //create new inspection criterion for the utility line
                        UtilityLineDesignValue surfaceBasedInspection = new UtilityLineDesignValue(criteria, vclUtilityLinePolyline.UtilityLine);
                        //adding the instance to the list
                        surfaceinspections.Add(surfaceBasedInspection);
                    }
                }//if count>0

            }//if inspectionCriteriaCollection!=null

            // All done
            return surfaceinspections;
        }
        /// <summary>
        /// Get supported utility node types, if available
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SupportedUtilityNodeType> GetNodeTypes()
        {
            if (m_Project == null)
            {
                return null;
            }

            return m_Project.NodeTypes;
        }
        /// <summary>
        /// Number of networks
        /// </summary>
        public int NumberOfNetworks
        {
            get { return m_Project.NumberOfNetworks; }
        }

        /// <summary>        
        /// Method to determine whether two planes intersect.
        /// </summary>
        /// <param name="plane1Pt1"></param>
        /// <param name="plane1Pt2"></param>
        /// <param name="plane1Pt3"></param>
        /// <param name="intersectionPt1"></param>
        /// <param name="intersectionPt2"></param>
        /// <returns></returns>
        public static bool GetPlaneIntersectionLine(Brimeto.Notelib.NLLocation plane1Pt1, Brimeto.Notelib.NLLocation plane1Pt2, Brimeto.Notelib.NLLocation plane1Pt3, 
            Brimeto.Notelib.NLLocation plane2Pt1, Brimeto.Notelib.NLLocation plane2Pt2, Brimeto.Notelib.NLLocation plane2Pt3, 
            out Notelib.NLLocation intersectionPt1, out Notelib.NLLocation intersectionPt2)
        {
            intersectionPt1 = null;
            intersectionPt2 = null;

            Brimeto.Vce.Geometry.Point3D p1 = GetPoint3D(plane1Pt1);
            Brimeto.Vce.Geometry.Point3D p2 = GetPoint3D(plane1Pt2);
            Brimeto.Vce.Geometry.Point3D p3 = GetPoint3D(plane1Pt3);

            Brimeto.Vce.Geometry.Plane3D plane1 = new Brimeto.Vce.Geometry.Plane3D(ref p1, ref p2, ref p3);

            Brimeto.Vce.Geometry.Point3D p4 = GetPoint3D(plane2Pt1);
            Brimeto.Vce.Geometry.Point3D p5 = GetPoint3D(plane2Pt2);
            Brimeto.Vce.Geometry.Point3D p6 = GetPoint3D(plane2Pt3);

            Brimeto.Vce.Geometry.Plane3D plane2 = new Brimeto.Vce.Geometry.Plane3D(ref p4, ref p5, ref p6);

            Brimeto.Vce.Geometry.Vector3D point = new Brimeto.Vce.Geometry.Vector3D();
            Brimeto.Vce.Geometry.Vector3D direction = new Brimeto.Vce.Geometry.Vector3D();
            if (Intersect(plane1, plane2, ref point, ref direction))
            {
                intersectionPt1 = new Notelib.NLLocation(point.X, point.Y, point.Z);
                intersectionPt2 = new Notelib.NLLocation(point.X + direction.X * 1.0, point.Y + direction.Y * 1.0, point.Z + direction.Z * 1.0);

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Convert a NLLocation to a Point3D
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        private static Brimeto.Vce.Geometry.Point3D GetPoint3D(Brimeto.Notelib.NLLocation loc)
        {
            return new Brimeto.Vce.Geometry.Point3D(loc.x, loc.y, loc.z);
        }

        /// <summary>
        /// Calculates the intersection of two 3D planes and results in a line
        /// </summary>
        /// <param name="p1">Plane 1</param>
        /// <param name="p2">Plane 2</param>
        /// <param name="intesectionPt">Point on the line</param>
        /// <param name="direction">Direction of the line</param>
        /// <returns>Whether there is an intersection</returns>
        private static bool Intersect(Brimeto.Vce.Geometry.Plane3D p1, Brimeto.Vce.Geometry.Plane3D p2, ref Brimeto.Vce.Geometry.Vector3D intesectionPt, ref Brimeto.Vce.Geometry.Vector3D direction)
        {
            Brimeto.Vce.Geometry.Vector3D vNrm = Brimeto.Vce.Geometry.Vector3D.CrossProduct(ref p1.normal, ref p2.normal);
            double aa = vNrm.Length2;

            if (aa == 0)
            {
                return false;
            }

            intesectionPt = (Brimeto.Vce.Geometry.Vector3D.CrossProduct(ref vNrm, ref p2.normal) * p1.d + Brimeto.Vce.Geometry.Vector3D.CrossProduct(ref p1.normal, ref vNrm) * p2.d) / aa;

            direction = vNrm;

            return true;
        }
#endregion

        #region Data members
        protected string m_sFileName;
        protected IVCLProject m_Project;
        protected bool m_bFileOpen;
        private RoadAlignment m_Alignment;
        protected double m_dMinElevation;
        protected double m_dMaxElevation;
        private IGCUtilityRun m_utilityRun;
        private static IVCLServer s_Server = null;
        #endregion
    }
}

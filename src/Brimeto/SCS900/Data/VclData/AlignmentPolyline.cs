using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Data;
using Brimeto.Vce.Alignment.Linestring;
using Brimeto.Vce.Data.SCS;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Geometry.PolySeg.Segment;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Data.VclData
{
    class AlignmentPolyline : Polyline, IGCPolyline, IGCReadonlyPolyline, IGCUtilityRunPolyline
    {
        public override bool IsReversed
        {
            get { return _reversed; }
        }

        List<UtilityLinePolyline> _polysegs;
        UtilityRunAdapter _alignment;
        bool _reversed = false;

        public AlignmentPolyline(VclDocument vclDoc, IVCLPolyseg[] polysegs, UtilityRunAdapter alignment, List<UtilityLinePolyline> compoundPolySegs)
            : base(vclDoc, polysegs)
        {
            _alignment = alignment;
            Label = _alignment.Name;
            _polysegs = compoundPolySegs;
        }

        # region IGCPolyline

        public override PolylineType Type
        {
            get { return PolylineType.kCompound; }
        }

        public override double StationOrigin
        {
            get
            {
                return _alignment.StartStation;
            }
        }

        public override double EndStation
        {
            get
            {
                return _alignment.GetStation(_polysegs.Last().EndPoint.Location);
            }
        }

        /// <summary>
        /// Returns the station value of a location if it equivalates to the polyseg. might through exception if out side of polyline
        /// </summary>
        public double Station(NLLocation location)
        {
            return _alignment.GetStation(location);
        }

        /// Retieving a polyline side by giving node point which is on this polyline and a location not on the line.
        /// Retrieving polyline tangent direction from a coincide node point if the node point is on this polyline

        /// Computing is defined in left forward or right backward.
        /// 1.Draw a tangent line, left normal line or right normal line.
        /// 2.Draw a line from point to the right end of the tangent line (xmax + 1000).
        /// 3.Compute the cross prodoct of the line and the tangent line.
        /// 4.Return left if it is positive, the point is left of the x axis.
        ///    Return right if it is negative, the point is right of the x axis.
        ///    Return on if it is zero or under a threshold, the point is on the x axis.
        ///    Return null if no line are found to be coincide with the node point.

        #region IGCReadonlyPolyline

        public NLMath.SideType? GetSideOffPolyline(IGCUtilityNodePoint node, NLLocation loc)
        {
            UtilityNodePoint nodePoint = node as UtilityNodePoint;
            if (null == nodePoint) throw new ArgumentException(String.Empty);

            NLLocation destLoc = null;
            NLLocation max = null;
            double distance;
            double cp;

            foreach (UtilityLinePolyline polySeg in _polysegs)
            {
                // first match yields first matched result. suppose an alignment can connect to one same point more than 2 times. 

                if (polySeg.UtilityLine.StartNode.Guid.Equals(nodePoint.ObjectGuid))//find first matched coincide point of the start point
                {
                    PolySeg _polyseg2 = ((Linestring)polySeg.UtilityLine).ComputePolySeg();
                    double tres = 0.0001; //must be close enough to the start point otherwise the direction will fail

                    Point3D point3d;
                    Vector3D v3d;
                    Segment segment;
                    double offset;
                    if (!_polyseg2.FindPointFromStation(tres, out segment, out offset, out point3d, out v3d)) continue;

                    double angle = NLMath.Mod2PI(v3d.Angle + (Math.PI / 2d));//assume _polyseg2 is tangent. rotate 90 degree as normal
                    destLoc = new NLLocation(point3d.X, point3d.Y);
                    max = destLoc.Traverse2D(angle, 1000);

                    NLMath.ComputeDownAndOut(destLoc, max, loc, out cp, out distance);

                    if (distance < 0)
                        return NLMath.SideType.kLeftSide;
                    else
                        return NLMath.SideType.kRightSide;
                }
                else if (polySeg.UtilityLine.EndNode.Guid.Equals(nodePoint.ObjectGuid))//find first matched coincide point of the end point
                {
                    PolySeg _polyseg = ((Linestring)polySeg.UtilityLine).ComputePolySeg();
                    double _tolerance = 0.0001; //must be close enough to the end point otherwise the direction will fail

                    Segment segment;
                    double offset;
                    Point3D point3d;
                    Vector3D v3d;
                    //find the station value of the end point by minus tolerance
                    double Stationvalue = _polyseg.LastNode.Station - _tolerance;

                    if (!_polyseg.FindPointFromStation(Stationvalue, out segment, out offset, out point3d, out v3d)) continue;

                    double angle = NLMath.Mod2PI(v3d.Angle + (Math.PI / 2d));//assume _polyseg is tangent. rotate 90 degree as normal
                    destLoc = new NLLocation(point3d.X, point3d.Y);
                    max = destLoc.Traverse2D(angle, 1000);

                    NLMath.ComputeDownAndOut(destLoc, max, loc, out cp, out distance);

                    if (distance < 0)
                        return NLMath.SideType.kLeftSide;
                    else
                        return NLMath.SideType.kRightSide;
                }
            }

            return null;
        }

        /// <summary>
        /// Find the tangent station of a coincide node point which on this compound polyline
        ///1.Find the first coincide node point
        ///2.locate the station value from the node point (for start node point, a small value is added; for end node point, a small value is minus)
        ///3.Compute the euler point, offset to the node point (station), the tangent direction of the polyline at this node point
        /// </summary>
        public double? GetStationTangentOfNode(IGCUtilityNodePoint node)
        {
            UtilityNodePoint nodePoint = node as UtilityNodePoint;
            if (null == nodePoint) throw new ArgumentException(String.Empty);

            foreach (UtilityLinePolyline polySeg in _polysegs)
            {
                if (polySeg.UtilityLine.StartNode.Guid.Equals(nodePoint.ObjectGuid))//find first matched coincide point of the start point
                {
                    PolySeg _polyseg2 = ((Linestring)polySeg.UtilityLine).ComputePolySeg();
                    double _tolerance = 0.0001; //must be close enough to the start point

                    Point3D point3d;
                    Vector3D v3d;
                    Segment segment;
                    double offset;
                    if (!_polyseg2.FindPointFromStation(_tolerance, out segment, out offset, out point3d, out v3d)) continue;

                    return v3d.Angle;
                }
                else if (polySeg.UtilityLine.EndNode.Guid.Equals(nodePoint.ObjectGuid))//find first matched coincide point of the end point
                {
                    PolySeg _polyseg = ((Linestring)polySeg.UtilityLine).ComputePolySeg();
                    double _tolerance = 0.0001; //must be close enough to the end point

                    Point3D point3d;
                    Vector3D v3d;
                    Segment segment;
                    double offset;
                    //find the station value of the end point by minus tolerance
                    double Stationvalue = _polyseg.LastNode.Station - _tolerance;

                    if (!_polyseg.FindPointFromStation(Stationvalue, out segment, out offset, out point3d, out v3d)) continue;

                    return v3d.Angle;
                }
            }

            return null;
        }


        /// <summary>
        ///Get supported utility line types from compound poly seg types
        /// </summary>
        public SupportedUtilityLineType LineTypes
        {
            get
            {
                SupportedUtilityLineType supportedLineType = 0;

                foreach (UtilityLinePolyline compolyseg in _polysegs)
                {
                    supportedLineType |= compolyseg.LineType;
                }

                return supportedLineType;
            }
        }

        # endregion IGCSideOffAngle

        # endregion IGCPolyline



        public bool ContainsObject(IGCShapeObject shapeObj)
        {
            bool returnValue = false;
            foreach (UtilityLinePolyline vcps in _polysegs)
            {
                if (vcps == shapeObj //  Alignment doesn't implement IGCShapeObject, so no one should pass it.
                    || vcps.ContainsObject(shapeObj))
                {
                    returnValue = true;
                    break;
                }
            }
 
            return returnValue;
        }

        /// <summary>
        /// Reverses this polyline and all its contained segments and points
        /// ** ASSUMPTION ** This MUST reverse the polyline in place (assumes the local member vars of this polyline have been updated to use this polyline with the new settings
        /// </summary>
        /// <returns>TRUE if reversed successfully, FALSE otherwise</returns>
        public bool Reverse()
        {
            _reversed = !_reversed;
            return true;
        }

        /// <summary>
        /// returns first first in the list of objects
        /// </summary>
        public IGCShapeObject GetFirstObject()
        {
            if (_polysegs == null || _polysegs.Count <= 0) return null;

            return _reversed == false ? _polysegs[0].StartPoint : _polysegs[_polysegs.Count - 1].EndPoint;
        }


        /// given an existing current shape object return the next in the list
        /// handles forward and backwards
        public bool GetNextObject(IGCShapeObject currentObj, out IGCShapeObject nextObj)
        {
            for (int i = 0; i < _polysegs.Count; i++)
            {
                UtilityLinePolyline polyseg = _polysegs[i];

                if (polyseg == currentObj)
                {
                    nextObj = _reversed == false ? polyseg.EndPoint : polyseg.StartPoint;
                    return true;
                }

                if (polyseg.ContainsObject(currentObj))
                {
                    if (currentObj == polyseg.StartPoint)
                    {
                        nextObj = _reversed == false ? polyseg : i - 1 >= 0 ? _polysegs[i - 1] : null;
                        return true;
                    }

                    if (currentObj == polyseg.EndPoint)
                    {
                        nextObj = _reversed == true ? polyseg : i + 1 < _polysegs.Count ? _polysegs[i + 1] : null;
                        return true;
                    }

                    nextObj = null; 
                    return false;
                }
            }

            nextObj = null;
            return false;
        }


        /// from a passed in GUID return the first encountered polysegment.
        /// matching GUID on start and end point
        public IGCShapeObject GetLineObjectByObjectId(Guid objectId)
        {
            foreach (UtilityLinePolyline polyseg in _polysegs)
            {
                if (polyseg.ObjectGuid == objectId)
                    return polyseg;
            }

            return null;
        }


        /// from a passed in GUID return the first encountered point.
        /// matching GUID on start and end point
        public IGCShapeObject GetPointObjectByObjectId(Guid objectId)
        {
            foreach (UtilityLinePolyline polyseg in _polysegs)
            {
                UtilityNodePoint node1 = polyseg.StartPoint as UtilityNodePoint;
                UtilityNodePoint node2 = polyseg.EndPoint as UtilityNodePoint;

                if (node1.ObjectGuid == objectId)
                    return node1;

                if (node2.ObjectGuid == objectId)
                    return node2;
            }

            return null;
        }

        /// <summary>
        /// assume this may be called multiple times, this is the total alignment converted to HD polyline (SH or GH)
        /// </summary>
        public SCS900Polyline ConvertToPolySeg()
        {
            if (this.segments.Count <= 0)
                return null;

            // now prepare to output
            SCS900Polyline pline = new SCS900Polyline();
            pline.IsReversed = this.IsReversed;
            foreach (SegmentBase ipline in segments)
            {
                if (ipline is LineSegment)
                {
                    LineSegment line = ipline as LineSegment;
                    NLLineSegment linesegment = new NLLineSegment(line.Point1.Location,
                                                                                                           line.Point2.Location,
                                                                                                           false,

                                                                                                           line.StartStation,
                                                                                                           line.EndStation);
                    pline.AddSegment(linesegment);
                }

                if (ipline is ArcSegment)
                {
                    ArcSegment arc = ipline as ArcSegment;
                    NLArcSegment arcsegment = new NLArcSegment(arc.Point1.Location,
                                                                                                            arc.RadiusPoint, arc.Point2.Location,

                                                                                                            arc.Left,
                                                                                                            false,
                                                                                                            arc.StartStation,
                                                                                                            arc.EndStation);
                    pline.AddSegment(arcsegment);
                }
            }

            pline.SetStationOrigin(this.StationOrigin);
            return pline;
        }
    }
}

/*
 * Builds a cross-section polyline point by point, maps its segments into a cross-section plane to
 * find the span around a station distance, and linearly interpolates a height there. Construct it
 * with the prototype as the first point, then call AppendSegment in order, since each new segment
 * chains from the last one. CreateOffsetCorridor makes a shifted copy, either through the document
 * or by offsetting each point inside the plane and mapping it back.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.VclData
{
    internal class CorridorSection : Polyline
    {
        private readonly IVCLCorridor theOriginalCorridor;
        private readonly ShapePoint thePrototype;

        public IVCLCorridor Corridor => theOriginalCorridor;
        /// <summary>
        /// Both ends are null until the first segment is appended, so a section holding only its
        /// prototype has a null Boundary.
        /// </summary>
        public IGCPoint StartPoint => segments.Count > 0 ? segments[0].Point1 : null;
        public IGCPoint EndPoint => segments.Count > 0 ? segments[segments.Count - 1].Point2 : null;

        public override NLBoundary Boundary
        {
            get
            {
                IGCPoint startPt = StartPoint;
                if (startPt == null || EndPoint == null)
                    return null;
                return new NLBoundary(StartPoint.Location, EndPoint.Location, true);
            }
        }

        public CorridorSection(VclDocument ownerDoc, IVCLCorridor origCorridor, ShapePoint proto) : base(ownerDoc, (IVCLPolyseg[])null)
        {
            theOriginalCorridor = origCorridor;
            thePrototype = proto;
        }

        /// <summary>
        /// The first call joins the prototype to srcPt, and every later call starts at the end
        /// point of the last segment, so points must arrive in path order.
        /// </summary>
        public void AppendSegment(ShapePoint srcPt)
        {
            SegmentBase ve;
            if (segments.Count > 0)
                ve = new LineSegment(segments[segments.Count - 1].EndPoint, srcPt);
            else
                ve = new LineSegment(thePrototype, srcPt);
            AddSegment(ve);
        }

        public double InterpolateHeight(double testStationDist, IXSectionPlane xSectionPlane)
        {
            NLLocation ptBefore, ptAfter;
            if (TryGetSectionSpan(testStationDist, xSectionPlane, out ptBefore, out ptAfter))
            {
                if (NLMath.IsSameDistance(ptBefore.x, testStationDist))
                    return ptBefore.y;
                if (NLMath.IsSameDistance(ptAfter.x, testStationDist))
                    return ptAfter.y;
                // This equals (t - before.x) / (after.x - before.x); for before (10, 2), after
                // (20, 4) and t = 15, dScale is 0.5 and the height is 3.
                double dScale = -((testStationDist - ptBefore.x) / (ptBefore.x - ptAfter.x));
                return (1 - dScale) * ptBefore.y + dScale * ptAfter.y;
            }
            // Sentinel height returned when no segment span covers the station.
            return -9.99e+27;
        }

        public bool TryGetSectionSpan(double ptStationPlace, IXSectionPlane xSectionPlane, out NLLocation ptBefore, out NLLocation ptAfter)
        {
            ptBefore = NLLocation.GetInvalidLoc();
            ptAfter = NLLocation.GetInvalidLoc();

            for (int i = 0; i < segments.Count; ++i)
            {
                SegmentBase csCurrEnt = segments[i];

                NLLocation ptStart;
                xSectionPlane.MapPointOntoXSection(csCurrEnt.Point1.Location, out ptStart);
                NLLocation ptMapped;
                xSectionPlane.MapPointOntoXSection(csCurrEnt.Point2.Location, out ptMapped);
                // Orders the two mapped ends by x, so the span test works whichever way the
                // segment runs.
                if (ptStart.x > ptMapped.x)
                    NLMath.Swap(ref ptStart, ref ptMapped);

                // A station left of this span is skipped unless it matches the start within
                // tolerance; because the first covering segment wins, a station on a shared vertex
                // uses the earlier segment.
                if (ptStationPlace <= ptStart.x)
                {
                    if (!NLMath.IsSameDistance(ptStationPlace, ptStart.x))
                        continue;
                }
                if (ptStationPlace < ptMapped.x || NLMath.IsSameDistance(ptStationPlace, ptMapped.x))
                {
                    ptBefore = ptStart;
                    ptAfter = ptMapped;
                    return true;
                }
            }

            return false;
        }

        internal CorridorSection CreateOffsetCorridor(double offsetDist, ShapeOffsetType offsetType, IXSectionPlane toPlane)
        {
            // Offsets from the plane are built by the document rather than point by point.
            if (offsetType == ShapeOffsetType.kOffsetFromPlane)
                return Document.BuildCorridorSection(offsetDist, this, toPlane);

            CorridorSection csReturn = null;
            for (int i = 0; i < PointCount; i++)
            {
                HiddenPoint point = GetPoint(i) as HiddenPoint;
                {
                    NLLocation nlLocation;
                    toPlane.MapPointOntoXSection(point.Location, out nlLocation);

                    nlLocation = nlLocation.Offset(offsetDist, 0, 1);

                    NLLocation pt;
                    toPlane.MapXSectionPtOntoMap(nlLocation, out pt);

                    HiddenPoint secondsP = new HiddenPoint(Document, pt, point.Name, point.Size, !point.IsVisible());

                    // The first mapped point becomes the prototype of the new section, and each
                    // later point appends a segment to it.
                    if (csReturn == null)
                        csReturn = new CorridorSection(Document, Corridor, secondsP);
                    else
                        csReturn.AppendSegment(secondsP);
                }
            }
            return csReturn;
        }
    }
}

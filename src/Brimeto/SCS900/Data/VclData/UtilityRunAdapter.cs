/*
 * Adapts a UtilityRun to IGCUtilityRun: most members forward to the wrapped run, and the adapter
 * also holds the UtilityLinePolyline links handed to it through AddLink. BuildAlignment walks the
 * run's lines in run order. For each line it takes the first link that matches, sets that link's
 * end points from a node-to-point map, and gathers the link's polysegs and segments into a new
 * AlignmentPolyline. Links must be added before BuildAlignment is called; a line with no link is
 * logged as a warning and skipped.
 */
using System.Collections.Generic;
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Units;
using Brimeto.Vce.Utility;
using nm = Brimeto.Notelib;

namespace Brimeto.SCS900.Data.VclData
{
    class UtilityRunAdapter : IGCUtilityRun, INLFormattableSmartString
    {
        
		/// <summary>
		/// Filled only through AddLink. When several links match the same line, the order they were
		/// added decides which one BuildAlignment uses.
		/// </summary>
		private List<UtilityLinePolyline> links;
		
		private UtilityRun utilityRun;
		
		private VclDocument document;
		public double StartStation {
			get { return utilityRun.StartStation; }
		}

		
		public double GetStation (NLLocation location) {
			Point3D point = new Point3D (location.x, location.y, location.z);
			// The wrapped run computes the station; the flag is passed through as given.
			double station = utilityRun.Station (point, true);
			// NaN is never returned: callers get the fixed value -9.99e+27 instead.
			if (double.IsNaN (station))
				return -9.99e+27;
			return station;
		}
		
		public Guid ProjectGuid {
			get { return utilityRun.UtilityNetwork.Guid; }
		}

		
		public Guid ObjectGuid {
			get { return utilityRun.Guid; }
		}

		
		public string Name {
			get { return utilityRun.Name; }
		}

		
		public string Description {
			get { return utilityRun.Description; }
		}

		
		public IEnumerable<UtilityLinePolyline> Links {
			get { return links; }
		}

		
		public UtilityRunAdapter (VclDocument ownerDocument, UtilityRun run) {
			document = ownerDocument;
			utilityRun = run;
			links = new List<UtilityLinePolyline> ();
		}

		
		public nm.NLSmartString ToSmartString () {
			return NLSmartString.FromFixedText (Name);
		}

		public override string ToString () {
			return Name;
		}

		
		internal void AddLink (UtilityLinePolyline line) {
			links.Add (line);
		}

		
		/// <summary>
		/// Reference comparison, so a different run object with equal content does not match.
		/// </summary>
		internal bool MatchesRun (object run) {
			return utilityRun == run;
		}

		internal AlignmentPolyline BuildAlignment (Dictionary<UtilityNode, ShapePoint> nodePoints) {
			IApplicationLogger log = ApplicationLoggerHolder.Logger;
			string msg = XorCharTransform.Transform ("", 61039) + Name;
			LoggingLevels level = LoggingLevels.Debug;
			log.Log (level, msg);
			AlignmentPolyline utilityRunVCL = null;
			// Sorting is tried once. If the run is still unsorted after SortRun, the else branch
			// logs and the method returns null.
			if (!utilityRun.IsSorted ()) {
				ApplicationLoggerHolder.Logger.Log (LoggingLevels.Debug, XorCharTransform.Transform ("", 62710));
				utilityRun.SortRun ();
			}
			if (utilityRun.IsSorted ()) {
				List<IGCSegment> segList = new List<IGCSegment> ();
				List<IVCLPolyseg> polys = new List<IVCLPolyseg> ();
				List<UtilityLinePolyline> arcs = new List<UtilityLinePolyline> ();
				IGCSegment segment = null;
				int lineIndex = 0;
				UtilityLine line = null;
				int arrayIndex;
				// Walks every entry of the run by index. Entries that are not a UtilityLine are
				// logged and skipped, so the alignment can hold fewer arcs than the run holds
				// entries.
				while (lineIndex < utilityRun.Count) {
					line = utilityRun.At (lineIndex) as UtilityLine;
					if (line != null) {
						ApplicationLoggerHolder.Logger.Log (LoggingLevels.Debug, XorCharTransform.Transform ("", 63238) + line.Name + XorCharTransform.Transform ("", 62068));
						bool lineContainsObjects = false;
						using (List<UtilityLinePolyline>.Enumerator linkEnumerator = links.GetEnumerator ()) {
							while (linkEnumerator.MoveNext ()) {
								UtilityLinePolyline vclArc = linkEnumerator.Current;
								if (vclArc.IsSameUtilityLine (line)) {
									lineContainsObjects = true;
									UtilityNode startNode = vclArc.UtilityLine.StartNode;
									// A node missing from the map gives a null point rather than
									// an exception.
									ShapePoint startPoint = nodePoints.ContainsKey (startNode) ? nodePoints [startNode] : null;
									UtilityNode endNode = vclArc.UtilityLine.EndNode;
									ShapePoint endPoint = nodePoints.ContainsKey (endNode) ? nodePoints [endNode] : null;
									vclArc.SetPoints (startPoint, endPoint);
									arcs.Add (vclArc);
									polys.AddRange (vclArc.Polysegs);
									arrayIndex = 0;
									while (arrayIndex < vclArc.SegmentCount) {
										segment = vclArc.GetSegment (arrayIndex);
										segList.Add (segment);
										arrayIndex++;
									}
									// Stops at the first matching link, so each line adds at most
									// one arc.
									break;
								}
							}
						}
						if (!lineContainsObjects) {
							ApplicationLoggerHolder.Logger.Log (LoggingLevels.Warning, XorCharTransform.Transform ("", 59460) + line.Name + XorCharTransform.Transform ("", 60032));
						}
					} else {
						ApplicationLoggerHolder.Logger.Log (LoggingLevels.Warning, XorCharTransform.Transform ("", 62942) + lineIndex);
					}
					int currentIndex = lineIndex;
					lineIndex = currentIndex + 1;
				}
				// Polysegs go to the constructor; segments are added afterwards in the same order
				// the run's lines were visited.
				utilityRunVCL = new AlignmentPolyline (document, polys.ToArray (), this, arcs);
				using (List<IGCSegment>.Enumerator segmentEnumerator = segList.GetEnumerator ()) {
					while (segmentEnumerator.MoveNext ()) {
						IGCSegment seg = segmentEnumerator.Current;
						utilityRunVCL.AddSegment (seg);
					}
				}
			} else {
				ApplicationLoggerHolder.Logger.Log (LoggingLevels.Debug, XorCharTransform.Transform ("", 62188));
			}
			return utilityRunVCL;
		}

		
		/// <summary>
		/// True when shapeObj is one of the links itself or is contained in any link. With no links
		/// it returns false.
		/// </summary>
		public bool ContainsObject (IGCShapeObject shapeObj) {
			using (List<UtilityLinePolyline>.Enumerator linkEnumerator = links.GetEnumerator()) {
				while (linkEnumerator.MoveNext ()) {
					UtilityLinePolyline current = linkEnumerator.Current;
					if (current == shapeObj) {
						return true;
					}
					if (!current.ContainsObject (shapeObj))
						continue;
					return true;
				}
			}
			return false;
		}
    }
}

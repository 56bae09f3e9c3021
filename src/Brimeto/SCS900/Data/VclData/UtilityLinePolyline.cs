/*
 * Wraps a UtilityLine from a VCL document as a polyline and exposes its type, network, material
 * and inspection data through the framework interfaces. The constructor stores the line and run
 * adapter and builds one design value per inspection criterion. Tolerances are read again from the
 * line's criteria on each access. Material data and elevation helpers are created on first use and
 * then reused. Start and end points stay null until SetPoints is called, and reversal only flips a
 * flag that IsReversed reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Spatial;
using Brimeto.SCS900.Resources;
using Brimeto.Vce.Alignment;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Construction;
using Brimeto.Vce.Interfaces.Utility;
using Brimeto.Vce.Utility;

namespace Brimeto.SCS900.Data.VclData
{
	class UtilityLinePolyline : Polyline, IGCUtilityLinePolyline, IGCPolyline, IGCUtilityObject, IGCReadonlyPolyline, IGCShapeObject
	{
		/// <summary>
		/// Toggled by Reverse and starts false; the shown code uses it only to answer IsReversed.
		/// </summary>
		private bool isReversed;

		private UtilityLine utilityLine;

		/// <summary>
		/// Supplies ProjectGuid and the stationing used by Station.
		/// </summary>
		private UtilityRunAdapter runAdapter;

		private IGCPoint startPoint;

		private IGCPoint endPoint;

		/// <summary>
		/// Loaded on first use by HasBell or UnitLength, then shared by both.
		/// </summary>
		private SiteImprovementMaterialCollection materialCollection;

		/// <summary>
		/// Built on first use by Elevation and reused after that.
		/// </summary>
		private UtilityLine.UtilityLineProperties lineProperties;

		/// <summary>
		/// Filled once in the constructor, one entry per inspection criterion on the line.
		/// </summary>
		private List<IGCInspectionDesignCriterion> designCriteria = new List<IGCInspectionDesignCriterion>();

		/// <summary>
		/// Cache for AllInspectionCollections, keyed by collection Guid.
		/// </summary>
		private Dictionary<Guid, NLSmartString> inspectionCollections = new Dictionary<Guid, NLSmartString>();

		public override PolylineType Type => PolylineType.UtilityLine;

		public SupportedUtilityLineType LineType
		{
			get
			{
				// Line types other than the three listed map to Unsupported.
				switch (utilityLine.LineType)
				{
				case UtilityLineType.Circular:
					return SupportedUtilityLineType.Circular;
				case UtilityLineType.Rectangular:
					return SupportedUtilityLineType.Rectangular;
				case UtilityLineType.UserDefined:
					return SupportedUtilityLineType.UserDefined;
				default:
					return SupportedUtilityLineType.Unsupported;
				}
			}
		}

		public SupportedNetworkType NetworkType => NetworkTypeConverter.ConvertNetworkType(utilityLine.NetworkType);

		public NLSmartString DisplayObjectTypeString
		{
			get
			{
				switch (utilityLine.LineType)
				{
				case UtilityLineType.Circular:
					return SCS900Strings.Lbl_UtilityCircularPipe;
				case UtilityLineType.Rectangular:
					return SCS900Strings.Lbl_UtilityRectangularPipe;
				case UtilityLineType.UserDefined:
					return SCS900Strings.Lbl_UtilityUserDefinedPipe;
				default:
					return SCS900Strings.Lbl_UtilityUnsupportedType;
				}
			}
		}

		public NLSmartString NetworkTypeString
		{
			get
			{
				switch (utilityLine.NetworkType)
				{
				case UtilityNetworkType.Cable:
					return SCS900Strings.Lbl_UtilityNetworkCable;
				case UtilityNetworkType.Gravity:
					return SCS900Strings.Lbl_UtilityNetworkGravity;
				case UtilityNetworkType.Pressurized:
					return SCS900Strings.Lbl_UtilityNetworkPressurized;
				default:
					return SCS900Strings.Lbl_UtilityUnsupportedType;
				}
			}
		}

		public string NetworkName => utilityLine.UtilityNetwork.Name;

		public UtilityLine UtilityLine => utilityLine;

		public IGCPoint StartPoint => startPoint;

		public IGCPoint EndPoint => endPoint;

		/// <summary>
		/// Nothing else sets these, so StartPoint and EndPoint return null until this is called.
		/// </summary>
		public void SetPoints(IGCPoint start, IGCPoint end)
		{
			startPoint = start;
			endPoint = end;
		}

		public Guid ProjectGuid => runAdapter.ProjectGuid;

		public Guid ObjectGuid => utilityLine.Guid;

		public Dictionary<Guid, NLSmartString> AllInspectionCollections
		{
			get
			{
				// The cache is refilled only while it is empty, so a line with no custom
				// collections repeats the lookup on every access.
				if (inspectionCollections.Count == 0)
				{
					UtilityBase siteImprovement = utilityLine.SiteImprovement;
					List<Brimeto.Vce.Interfaces.SnapIn.ISnapIn> criteria = siteImprovement.GetInspectionCriteria();
					if (criteria.Count > 0)
					{
						foreach (Brimeto.Vce.Interfaces.SnapIn.ISnapIn current in criteria)
						{
							InspectionCriteriaCollection inspectionCriteriaCollection = current as InspectionCriteriaCollection;
							// Keeps only custom collections, and the ContainsKey check skips a
							// Guid that was already added.
							if (inspectionCriteriaCollection != null && inspectionCriteriaCollection.PropertyType == InspectionPropertyType.Custom && !inspectionCollections.ContainsKey(inspectionCriteriaCollection.Guid))
							{
								inspectionCollections.Add(inspectionCriteriaCollection.Guid, NLSmartString.FromFixedText(inspectionCriteriaCollection.Name));
							}
						}
					}
				}
				return inspectionCollections;
			}
		}

		public Guid InspectionCollectionGuid
		{
			get
			{
				// A line without inspection criteria reports Guid.Empty.
				if (utilityLine.InspectionCriteria != null)
				{
					return utilityLine.InspectionCriteria.Guid;
				}
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Sorts the criteria by Order and returns a new list on each call, so callers can't
		/// reorder designCriteria.
		/// </summary>
		public IEnumerable<IGCInspectionDesignCriterion> InspectionCollection => (from criterion in designCriteria
		orderby criterion.Order
		select criterion).ToList();

		public uint MaterialProperties => utilityLine.MaterialProperties;

		public uint SiteImprovement => utilityLine.SiteImprovement.SerialNumber;

		public override string Description => utilityLine.Name;

		public bool HasBell
		{
			get
			{
				if (materialCollection == null)
				{
					materialCollection = TakeoffSettings.ProvideSiteImprovementMaterialCollection(utilityLine.CurrentProject);
				}
				// Each cast assumes that Lookup returns the shape class matching LineType. Any
				// other type makes the cast throw InvalidCastException.
				switch (utilityLine.LineType)
				{
				case UtilityLineType.Circular:
					return ((CircularPipeSiteI)materialCollection.Lookup(utilityLine.MaterialProperties)).HasBell;
				case UtilityLineType.Rectangular:
					return ((RectangularShape)materialCollection.Lookup(utilityLine.MaterialProperties)).HasBell;
				case UtilityLineType.UserDefined:
					return ((UserDefinedUtilityShape)materialCollection.Lookup(utilityLine.MaterialProperties)).HasBell;
				default:
					return false;
				}
			}
		}

		public double UnitLength
		{
			get
			{
				if (materialCollection == null)
				{
					materialCollection = TakeoffSettings.ProvideSiteImprovementMaterialCollection(utilityLine.CurrentProject);
				}
				switch (utilityLine.LineType)
				{
				case UtilityLineType.Circular:
					return ((PipeBase)(CircularPipeSiteI)materialCollection.Lookup(utilityLine.MaterialProperties)).UnitLength;
				case UtilityLineType.Rectangular:
					return ((PipeBase)(RectangularShape)materialCollection.Lookup(utilityLine.MaterialProperties)).UnitLength;
				case UtilityLineType.UserDefined:
					return ((PipeBase)(UserDefinedUtilityShape)materialCollection.Lookup(utilityLine.MaterialProperties)).UnitLength;
				default:
					// Unsupported line types return this fixed value instead of a unit length.
					return -9.99e+27;
				}
			}
		}

		public double Length => utilityLine.Length;

		public double Slope
		{
			get
			{
				_ = utilityLine.Slope;
				double result = utilityLine.Slope;
				return result;
			}
		}

		public double? SlopeTolerance
		{
			get
			{
				double? result = null;
				if (utilityLine.InspectionCriteria != null)
				{
					// Every Slope criterion is checked and the last one with a usable tolerance
					// wins. NaN and zero tolerances are skipped, so the result stays null if none
					// is usable.
					foreach (InspectionCriteria item in utilityLine.InspectionCriteria)
					{
						if (item.PipeProperty == UtilityPipeProperty.Slope)
						{
							if (!double.IsNaN(item.Tolerance) && item.Tolerance != 0.0)
							{
								result = item.Tolerance;
							}
						}
					}
				}
				return result;
			}
		}

		public double Elevation(NLLocation location)
		{
			if (lineProperties == null)
			{
				lineProperties = new UtilityLine.UtilityLineProperties(utilityLine);
			}
			// Converts the location to a station along the utility line, then reads the design
			// elevation at that station. This differs from Station below, which asks the run
			// adapter.
			return lineProperties.Elevation(utilityLine.Station(new Point3D(location.x, location.y, location.z)));
		}

		public double? MinimumSlope
		{
			get
			{
				double? result = null;
				if (utilityLine.InspectionCriteria != null)
				{
					// Same rule as SlopeTolerance, applied to MinimumSlope criteria: the last
					// usable tolerance is kept, and null means none was usable.
					foreach (InspectionCriteria item in utilityLine.InspectionCriteria)
					{
						if (item.PipeProperty == UtilityPipeProperty.MinimumSlope)
						{
							if (!double.IsNaN(item.Tolerance) && item.Tolerance != 0.0)
							{
								result = item.Tolerance;
							}
						}
					}
				}
				return result;
			}
		}

		public double? XYTolerance
		{
			get
			{
				// Unlike the other tolerances, this falls back to 0.25 when no XyCoordinates
				// criterion has a usable tolerance, instead of returning null.
				double? result = 0.25;
				if (utilityLine.InspectionCriteria != null)
				{
					foreach (InspectionCriteria item in utilityLine.InspectionCriteria)
					{
						if (item.PipeProperty == UtilityPipeProperty.XyCoordinates && !double.IsNaN(item.Tolerance) && item.Tolerance != 0.0)
						{
							result = item.Tolerance;
						}
					}
				}
				return result;
			}
		}

		public UtilityLinePolyline(VclDocument document, VCLPolySeg plSeg, UtilityLine line, UtilityRunAdapter netUtilities)
			: base(document, plSeg)
		{
			utilityLine = line;
			if (line.InspectionCriteria != null)
			{
				// Each criterion is wrapped together with the line, so a design value can refer to
				// its pipe.
				foreach (InspectionCriteria current in line.InspectionCriteria)
				{
					UtilityLineDesignValue item = new UtilityLineDesignValue(current, line);
					designCriteria.Add(item);
				}
			}
			isReversed = false;
			runAdapter = netUtilities;
		}

		internal bool IsSameUtilityLine(object line)
		{
			return utilityLine == line;
		}

		public bool ContainsObject(IGCShapeObject shapeObj)
		{
			// Only node points can match, and they match only when they are the line's start or
			// end node. Every other shape object gives false.
			UtilityNodePoint nodePoint = shapeObj as UtilityNodePoint;
			if (nodePoint != null)
			{
				Guid objectGuid = nodePoint.ObjectGuid;
				if (utilityLine.StartNode.Guid == objectGuid || utilityLine.EndNode.Guid == objectGuid)
				{
					return true;
				}
			}
			return false;
		}

		public override bool IsReversed => isReversed;

		public bool Reverse()
		{
			// Only the flag changes here; no geometry or point is swapped. The method always
			// reports success.
			isReversed = !isReversed;
			return true;
		}

		public double Station(NLLocation location)
		{
			// Stationing goes through the run adapter rather than the single line, so the value
			// comes from that adapter's own reckoning.
			return runAdapter.GetStation(location);
		}
	}
}

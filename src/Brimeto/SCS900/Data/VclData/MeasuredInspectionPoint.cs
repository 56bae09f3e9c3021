/*
 * Presents a measured utility inspection as a hidden shape point. Its flags always say measured,
 * and only IsReinspection depends on the inspection. The single-attribute indexer answers four
 * attributes itself and passes the rest to the base. These are the result group (state, notes,
 * photos), the design reference and the inspection ID from the inspection, plus the inspection
 * info, which carries the design point Guid given at construction. The copy constructor makes the
 * same measurement refer to another design point and records which inspection it overrides.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Interfaces.Utility;
using Brimeto.Vce.Utility;

namespace Brimeto.SCS900.Data.VclData
{
	internal class MeasuredInspectionPoint : ShapePoint, IGCInspectionPoint, IGCPoint, IGCShapeObject, INLPointLocation, IEquatable<IGCShapeObject>, Brimeto.Notelib.INLFormattableSmartString
	{
		/// <summary>
		/// Reported only as gInspectionDesignPointID in InspectionInfo. It can differ from
		/// DesignGuid, which comes from the inspection geometry.
		/// </summary>
		private Guid designPointGuid;

		private UtilityInspection inspection;

		/// <summary>
		/// Guid.Empty unless it is set by the copy constructor.
		/// </summary>
		private Guid overriddenInspectionGuid;

		private DateTime gpsTime;

		public override bool IsVisible()
		{
			return false;
		}

		/// <summary>
		/// Always true, because IsInspectionMeasured is fixed to true.
		/// </summary>
		public bool IsInspectionPoint => IsInspectionDesign || IsInspectionMeasured || IsInspectionAutoSaved || IsLinkedInspection;

		public bool IsInspectionMeasured => true;

		public bool IsLinkedInspection => false;

		public bool IsInspectionDesign => false;

		public bool IsInspectionAutoSaved => false;

		public bool IsReinspection => inspection.Reinspect;

		public DateTime GpsTime => gpsTime;

		public Guid InspectionGuid => inspection.Guid;

		internal UtilityInspection Inspection => inspection;

		public Guid DesignGuid
		{
			get
			{
				// Goes through the indexer, so this returns the inspection geometry's Guid, not
				// designPointGuid.
				if (this[PointAttributes.VclDesignRef] is JOB_VCL_OBJ_REF jOB_VCL_OBJ_REF)
				{
					return jOB_VCL_OBJ_REF.gObject;
				}
				return Guid.Empty;
			}
		}

		public Guid GroupGuid => inspection.Group.Guid;

		public Guid OverriddenInspectionGuid => overriddenInspectionGuid;

		public Guid CriteriaCollectionGuid
		{
			get
			{
				IPipingGeometry inspectionGeometry = inspection.InspectionGeometry;
				// Only line and node geometries have inspection criteria here; any other geometry
				// type gives Guid.Empty.
				if (inspectionGeometry is UtilityLine utilityLine)
				{
					return utilityLine.InspectionCriteria.Guid;
				}
				if (inspectionGeometry is UtilityNode utilityNode)
				{
					return utilityNode.InspectionCriteria.Guid;
				}
				return Guid.Empty;
			}
		}

		public MeasuredInspectionPoint(VclDocument document, double x, double y, double z, Guid designPoint, UtilityInspection utilityInspection)
			: base(document, x, y, z, utilityInspection.Name, utilityInspection.Description)
		{
			designPointGuid = designPoint;
			inspection = utilityInspection;
			// GpsTime is this local-time value, taken once from RecordedTime.
			gpsTime = inspection.RecordedTime.ToLocalTime();
			overriddenInspectionGuid = Guid.Empty;
		}

		public MeasuredInspectionPoint(MeasuredInspectionPoint source, Guid designPoint, Guid overriddenInspection)
			: this(source.Document, source.Location.x, source.Location.y, source.Location.z, designPoint, source.inspection)
		{
			// Runs after the chained constructor has set the field to Guid.Empty, so this value
			// replaces that default.
			overriddenInspectionGuid = overriddenInspection;
		}

		public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
		{
			get
			{
				IShapeAttributeMap shapeAttributeMap = new ShapeAttributeMap();
				ShapeAttribute[] array = atttributes;
				// Attributes with a null value are left out of the result map.
				foreach (ShapeAttribute shapeAttribute in array)
				{
					object obj = this[shapeAttribute];
					if (obj != null)
					{
						shapeAttributeMap[shapeAttribute] = obj;
					}
				}
				return shapeAttributeMap;
			}
		}

		public override object this[ShapeAttribute attribute]
		{
			get
			{
				if (attribute == PointAttributes.InspectionResultGroup)
				{
					// Only Passed and Failed have their own result; every other state is reported
					// as INSPECTION_UNKNOWN.
					jobInspectionResultType eInspectionResult = inspection.InspectionState switch
					{
						InspectionResultStates.Passed => jobInspectionResultType.INSPECTION_PASSED, 
						InspectionResultStates.Failed => jobInspectionResultType.INSPECTION_FAILED, 
						_ => jobInspectionResultType.INSPECTION_UNKNOWN, 
					};
					return new JOB_INSPECTION_RESULT_GROUP
					{
						gSyncId = inspection.Group.Guid,
						eInspectionResult = eInspectionResult,
						wzNote = inspection.Notes,
						wzPhotos = inspection.PhotographPaths
					};
				}
				if (attribute == PointAttributes.VclDesignRef)
				{
					return new JOB_VCL_OBJ_REF
					{
						gObject = inspection.InspectionGeometry.Guid,
						gProject = inspection.InspectionGeometry.UtilityNetwork.Guid
					};
				}
				if (attribute == PointAttributes.InspectionID)
				{
					return new JOB_INSPECTION_ID
					{
						gInspectionID = inspection.Guid
					};
				}
				// Any attribute except InspectionInfo that was not handled above falls through to
				// the base.
				if (attribute != PointAttributes.InspectionInfo)
				{
					return base[attribute];
				}
				// Maps the measured position, for example ManholeSite to INVESTIGATION_HOLE; an
				// unmatched position gives UNKNOWN.
				jobInspectionMeasureType eInspectionMeasurementType = inspection.MeasuredRelativePosition switch
				{
					InspectionMeasuredLocation.FacilityReferencePoint => jobInspectionMeasureType.FACILITY_POINT, 
					InspectionMeasuredLocation.HeadwallSite => jobInspectionMeasureType.SHELF_BRACKET, 
					InspectionMeasuredLocation.ManholeSite => jobInspectionMeasureType.INVESTIGATION_HOLE, 
					_ => jobInspectionMeasureType.UNKNOWN, 
				};
				return new JOB_INSPECTION_INFO
				{
					gInspectionDesignPointID = designPointGuid,
					eInspectionMeasurementType = eInspectionMeasurementType
				};
			}
		}
	}
}

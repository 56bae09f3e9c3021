/*
 * Presents a linked inspection record, together with the utility inspection it belongs to, as a
 * shape point. Its flags come from the linked record's data group. Only group 12 makes the point
 * visible, as a design point. The single-attribute indexer builds the design reference and the
 * linked result ID from the utility inspection, and the inspection ID from the linked record. For
 * design points it also overrides the data group and record type, and it passes everything else to
 * the base. The multi-attribute indexer and DesignGuid both read through it.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Utility;

namespace Brimeto.SCS900.Data.VclData
{
	internal class LinkedInspectionPoint : ShapePoint, IGCInspectionPoint, IGCPoint, IGCShapeObject, INLPointLocation, IEquatable<IGCShapeObject>, Brimeto.Notelib.INLFormattableSmartString
	{
		private UtilityInspection inspection;

		private linkedUtilityInspection linkedInspection;

		private DateTime gpsTime;

		public override bool IsVisible()
		{
			return IsInspectionDesign;
		}

		/// <summary>
		/// IsLinkedInspection mirrors IsInspectionMeasured, so this is true exactly when the data
		/// group is 11, 12 or 13.
		/// </summary>
		public bool IsInspectionPoint => IsInspectionMeasured || IsInspectionDesign || IsInspectionAutoSaved || IsLinkedInspection;

		public bool IsInspectionMeasured
		{
			get
			{
				if (!IsInspectionDesign && !IsInspectionAutoSaved)
				{
					return linkedInspection.eDataGroup == 11;
				}
				return false;
			}
		}

		public bool IsLinkedInspection => IsInspectionMeasured;

		public bool IsInspectionDesign => linkedInspection.eDataGroup == 12;

		public bool IsInspectionAutoSaved => linkedInspection.eDataGroup == 13;

		public bool IsReinspection => false;

		public Guid InspectionGuid => linkedInspection.Guid;

		public Guid DesignGuid
		{
			get
			{
				// With this class's indexer, VclDesignRef always yields a JOB_VCL_OBJ_REF, so the
				// result is the inspection geometry's Guid.
				if (this[PointAttributes.VclDesignRef] is JOB_VCL_OBJ_REF jOB_VCL_OBJ_REF)
				{
					return jOB_VCL_OBJ_REF.gObject;
				}
				return Guid.Empty;
			}
		}

		public DateTime GpsTime => gpsTime;

		public Guid OverriddenInspectionGuid => Guid.Empty;

		public Guid UtilityGuid => inspection.Guid;

		public Guid CriteriaCollectionGuid => Guid.Empty;

		public LinkedInspectionPoint(VclDocument document, double x, double y, double z, linkedUtilityInspection linkedUtilityInspection, UtilityInspection utilityInspection)
			: base(document, x, y, z, linkedUtilityInspection.Name, linkedUtilityInspection.Description)
		{
			linkedInspection = linkedUtilityInspection;
			// RecordedTime is converted to local time once, here; GpsTime then returns this stored
			// value.
			gpsTime = linkedInspection.RecordedTime.ToLocalTime();
			inspection = utilityInspection;
		}

		public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
		{
			get
			{
				IShapeAttributeMap shapeAttributeMap = new ShapeAttributeMap();
				ShapeAttribute[] array = atttributes;
				// Attributes whose value is null are left out of the map, so a missing key means
				// null.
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
				// These three attributes are answered before the design check, so they hold for
				// every data group.
				if (attribute == PointAttributes.VclDesignRef)
				{
					return new JOB_VCL_OBJ_REF
					{
						gObject = inspection.InspectionGeometry.Guid,
						gProject = inspection.InspectionGeometry.UtilityNetwork.Guid
					};
				}
				if (attribute == PointAttributes.LinkedResultID)
				{
					return new JOB_LINKED_RESULT_ID
					{
						gInspectionID = inspection.Guid
					};
				}
				if (attribute == PointAttributes.InspectionID)
				{
					return new JOB_INSPECTION_ID
					{
						gInspectionID = linkedInspection.Guid
					};
				}
				// Only design points (group 12) override DataGroup and RecordType; all other
				// points take these from the base.
				if (IsInspectionDesign)
				{
					if (attribute == PointAttributes.DataGroup)
					{
						return jobDataGroup.DG_INSPECTION_DESIGN;
					}
					if (attribute == PointAttributes.RecordType)
					{
						return new JOB_POINT_RECORD_TYPE
						{
							ePointRecType = jobPointRecType.REC_CONTROL_ASSOCIATED,
							ePointPrecisionType = jobPrecisionType.PREC_UNKNOWN,
							ePointRecSubType = jobPointSubType.SUBTYPE_UNINITIALISED
						};
					}
				}
				return base[attribute];
			}
		}
	}
}

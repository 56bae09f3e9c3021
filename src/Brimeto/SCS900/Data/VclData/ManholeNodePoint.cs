/*
 * Builds a utility node point that resolves its manhole material at construction, the same way as
 * the headwall point. Its public properties forward to that material. Diameter adds the wall
 * thickness through ComputeDiameter.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Utility;

namespace Brimeto.SCS900.Data.VclData
{
	internal class ManholeNodePoint : UtilityNodePoint, IGCPoint, IGCShapeObject, INLPointLocation, IEquatable<IGCShapeObject>, Brimeto.Notelib.INLFormattableSmartString, IGCUtilityNodePoint, IGCUtilityObject, IGCUtilityNodeManhole
	{
		private ManholeSiteI manhole;

		public double CenterDiatance => manhole.CenterDistance;

		public bool CenterEntrance => manhole.CenterEntrance;

		public double Diameter => ComputeDiameter(manhole);

		public bool IsEccentric => manhole.IsEccentric;

		public double Thickness => manhole.Thickness;

		public string MeasurementSide => manhole.MeasurementSide.ToString();

		public ManholeNodePoint(VclDocument document, double x, double y, double z, string name, string description, UtilityNode node)
			: base(document, x, y, z, name, description, node)
		{
			SiteImprovementMaterialCollection siteImprovementMaterialCollection = TakeoffSettings.ProvideSiteImprovementMaterialCollection(node.MyProject());
			// A lookup result that is not a ManholeSiteI throws InvalidCastException; the
			// properties below rely on this field.
			manhole = (ManholeSiteI)siteImprovementMaterialCollection.Lookup(node.MaterialProperties);
		}

		/// <summary>
		/// Adds the thickness on both sides unless it is NaN. For example, diameter 1.2 and
		/// thickness 0.1 give 1.4, and a NaN thickness gives 1.2.
		/// </summary>
		internal static double ComputeDiameter(ManholeSiteI site)
		{
			double num = site.Diameter;
			if (!double.IsNaN(site.Thickness))
			{
				num += 2.0 * site.Thickness;
			}
			return num;
		}
	}
}

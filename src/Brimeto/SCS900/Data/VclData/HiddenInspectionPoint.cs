/*
 * Shape point that carries a utility inspection but is never displayed, because IsVisible always
 * returns false.
 */
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.VclData
{
	internal class HiddenInspectionPoint : ShapePoint
	{
		private Brimeto.Vce.Utility.UtilityInspection inspection;

		public override bool IsVisible()
		{
			return false;
		}

		public HiddenInspectionPoint(VclDocument document, double x, double y, double z, string name, string description, Brimeto.Vce.Utility.UtilityInspection utilityInspection)
			: base(document, x, y, z, name, description)
		{
			// The inspection is stored as given, with no null check.
			inspection = utilityInspection;
		}
	}
}

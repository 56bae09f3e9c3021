using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.ForeignCad;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Geometry.PolySeg.Segment;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLViewableEntity : IVCLViewableEntity
	{
		private ViewableEntity entity;

		public string Layer
		{
			get
			{
				// The layer name is read live from the entity on every call; an adapter made without an
				// entity has no layer.
				return entity?.MyLayer().Name;
			}
		}

		/// <summary>
		/// Always reports black, whatever the entity's own colour.
		/// </summary>
		public int Color => ColorHelper.BlackColor;
	}
}

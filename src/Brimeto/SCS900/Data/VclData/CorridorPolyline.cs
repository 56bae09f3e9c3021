/*
 * Wraps a corridor's polyline segment as a corridor-type polyline whose label is set from the
 * corridor's name.
 */
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.VclData
{
	class CorridorPolyline : Polyline
	{
		private readonly IVCLCorridor corridor;

		public override PolylineType Type => PolylineType.CorridorLine;

		public IVCLCorridor Corridor => corridor;

		public CorridorPolyline(VclDocument document, IVCLCorridor parent, IVCLPolyseg polySeg)
			: base(document, polySeg)
		{
			corridor = parent;
			Label = parent.Name;
		}
	}
}

/*
 * Wraps a HorizontalAlignment so callers can work through the IVCL interfaces. Each read of the
 * station table builds a fresh wrapper, and stations are created without consulting the alignment.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Alignment;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLHorizontalAlignment : IVCLHorizontalAlignment
	{
		private readonly HorizontalAlignment horizontalAlignment;

		public VCLHorizontalAlignment(HorizontalAlignment horizontalAlignment)
		{
			this.horizontalAlignment = horizontalAlignment;
		}

		public IVCLStationEquationTable StationTable
		{
			get
			{
				// An alignment with no station table yields null rather than a wrapper around
				// null.
				if (horizontalAlignment.StationTable == null)
				{
					return null;
				}
				return new VCLStationEquationTable(horizontalAlignment.StationTable);
			}
		}

		public IVCLStation CreateStation(double segmentStation, int segment)
		{
			return new VCLStation(segmentStation, segment);
		}
	}
}

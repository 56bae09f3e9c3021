/*
 * Read-only adapter over one IStationEquation: Back and Ahead are read from the wrapped equation
 * on every access, so later changes to it show through.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Alignment;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLStationEquation : IVCLStationEquation
	{
		private readonly IStationEquation stationEquation;

		public VCLStationEquation(IStationEquation stationEquation)
		{
			this.stationEquation = stationEquation;
		}

		public double Back
		{
			get
			{
				return stationEquation.Back;
			}
		}

		public double Ahead
		{
			get
			{
				return stationEquation.Ahead;
			}
		}
	}
}

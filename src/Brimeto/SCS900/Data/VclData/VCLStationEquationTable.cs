/*
 * Adapts a StationEquationTable to the IVCL interfaces, converting between lengths along the
 * alignment and stations by delegating to the table and wrapping its results in VCLStation.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Alignment;
using Brimeto.Vce.Alignment.Parameters;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLStationEquationTable : IVCLStationEquationTable
	{
		private readonly StationEquationTable stationEquationTable;

		public VCLStationEquationTable(StationEquationTable stationEquationTable)
		{
			this.stationEquationTable = stationEquationTable;
		}

		public int Count
		{
			get
			{
				return stationEquationTable.Count;
			}
		}

		public IVCLStationEquation GetStationEquation(int index)
		{
			// The entry is read twice; a null entry gives null instead of a wrapper.
			if (stationEquationTable[index] == null)
			{
				return null;
			}
			return new VCLStationEquation(stationEquationTable[index]);
		}

		public IVCLStation DistanceToStation(double lengthOnAlignment)
		{
			IStation station = stationEquationTable.DistanceToStation(lengthOnAlignment);
			// The station's Zone fills the same constructor slot that CreateStation fills with a
			// segment number.
			return new VCLStation(station.Value, station.Zone);
		}

		public double StationToDistance(IVCLStation station)
		{
			VCLStation vclStation = station as VCLStation;
			// Any station that is not a VCLStation, null included, gets the constant -9.99E+27
			// instead of an exception.
			if (vclStation == null)
			{
				return -9.99E+27;
			}
			return stationEquationTable.StationToDistance((IStation)vclStation.TheStation);
		}
	}
}

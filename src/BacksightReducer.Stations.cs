using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Data.VclData;

internal partial class BacksightReducer
{
	/// <summary>
	/// Returns true only when at least one entry had a valid setup (TotalStation) or a known
	/// horizontal position (other codes), so callers can tell whether this pass produced anything.
	/// </summary>
	private bool ProcessRawData(ErrorCodes d)
	{
		// num is the position in the list, num2 the entries counted so far in this pass, num3 the
		// running total checked at the end.
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		List<RawDataEntry> list = StationPointPairs;
		bool flag = default(bool);
		foreach (RawDataEntry item in list)
		{
			if (d == ErrorCodes.TotalStation)
			{
				flag = false;
				if (item.Station is Brimeto.Vce.Data.RawData.RDTotalStation)
				{
					Brimeto.Vce.Data.RawData.RDTotalStation rDTotalStation = (Brimeto.Vce.Data.RawData.RDTotalStation)(object)item.Station;
					// Stations whose serial is in RemovedPointSerials are skipped before any setup
					// check is done.
					if (RemovedPointSerials.Contains(((Brimeto.Vce.Data.RawData.RawDataBase)rDTotalStation).SerialNumber))
					{
						continue;
					}
					switch (rDTotalStation.SetupType)
					{
					case Brimeto.Vce.Data.RawData.SetupType.TwoPoint:
						flag = StationOrientation.IsSetupTypeOneValid(this, item.Point, rDTotalStation);
						break;
					case Brimeto.Vce.Data.RawData.SetupType.ThreePoint:
						flag = StationOrientation.IsSetupTypeTwoValid(this, item.Point, rDTotalStation);
						break;
					case Brimeto.Vce.Data.RawData.SetupType.ThreeSlope:
					case Brimeto.Vce.Data.RawData.SetupType.TwoPlaneAngle:
						flag = TotalStationSetupCalculator.ComputeSetup(this, item.Point, rDTotalStation);
						break;
					case Brimeto.Vce.Data.RawData.SetupType.Resection:
						// A resection with more than one backsight point is validated like a
						// three-point setup, or fully computed when the station has no horizontal
						// position yet. With one backsight it falls back to the two-point check.
						if (RawDataCache.GetBacksightPoints(rDTotalStation).Count > 1)
						{
							// The setup is computed only when the station has neither a known
							// horizontal position nor a primary CSD component; otherwise the
							// existing position is checked.
							if (!item.Point.IsHorizontalKnown && !Adjuster.HasPrimaryComponent(item.Point.PointNumber, Brimeto.Vce.Coordinates.CoordSystem.CSD))
							{
								flag = TotalStationSetupCalculator.ComputeSetup(this, item.Point, rDTotalStation);
							}
							else
							{
								flag = StationOrientation.IsSetupTypeTwoValid(this, item.Point, rDTotalStation);
							}
						}
						else
						{
							flag = StationOrientation.IsSetupTypeOneValid(this, item.Point, rDTotalStation);
						}
						break;
					// A benchmark setup leaves flag false, so it is never reduced or counted.
					case Brimeto.Vce.Data.RawData.SetupType.Benchmark:
						break;
					}
					if (flag)
					{
						// Observations are reduced only when the station is not pending, but a
						// valid setup is counted either way.
						if (!PendingStationSerials.Contains(((Brimeto.Vce.Data.RawData.RawDataBase)rDTotalStation).SerialNumber))
						{
							ReduceTotalStationObservations(rDTotalStation);
						}
						num2++;
					}
				}
			}
			else
			{
				switch (d)
				{
				case ErrorCodes.RtkVector:
					HasRtkVectorObservations(item.Point);
					break;
				case ErrorCodes.Intersection:
					IntersectionDeriver.DerivePoint(this, item.Point);
					break;
				case ErrorCodes.Backsight:
					DeriveBacksightPoints(item.Point);
					break;
				case ErrorCodes.Laser:
					HasLaserObservations(item.Point);
					break;
				case ErrorCodes.GroundVector:
					HasGroundVectorObservations(item.Point);
					break;
				}
				if (item.Point.IsHorizontalKnown)
				{
					num2++;
				}
			}
			// Progress is reported every 100 entries, skipping index 0.
			if (num > 0 && num % 100 == 0)
			{
				ComputeProgress(0);
			}
			// On the last entry, this pass's count is added to the total. The counters are reset
			// only when something was counted.
			if (list.Count == num + 1)
			{
				num3 += num2;
				if (num2 != 0)
				{
					num = -1;
					num2 = 0;
				}
			}
			num++;
		}
		return num3 != 0;
	}

	/// <summary>
	/// Results are grouped by station setup serial, so one station can hold several results of
	/// different kinds.
	/// </summary>
	public void AddTotalStationSetup(Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult d)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> value = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (!stationResults.TryGetValue(d.StationSetupSerialNumber, out value))
		{
			stationResults[d.StationSetupSerialNumber] = value = new List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>();
		}
		value.Add(d);
	}

	/// <summary>
	/// Returns the first TotalStationSetupResult stored for the serial, or null when the serial is
	/// unknown or holds no result of that type.
	/// </summary>
	public Brimeto.Vce.Data.Results.ComputationEngine.TotalStationSetupResult GetTotalStationSetup(uint d)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> value = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (stationResults.TryGetValue(d, out value))
		{
			foreach (Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult item in value)
			{
				Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult obj = item;
				if (obj is Brimeto.Vce.Data.Results.ComputationEngine.TotalStationSetupResult tSResult)
				{
					return tSResult;
				}
			}
			return null;
		}
		return null;
	}

	public void AddPhotoStationSetup(Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult d)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> value = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (!photoStationSetups.TryGetValue(d.StationSetupSerialNumber, out value))
		{
			photoStationSetups[d.StationSetupSerialNumber] = value = new List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>();
		}
		value.Add(d);
	}

	/// <summary>
	/// Returns the first PhotoStationSetupResult for the serial, or null when there is none.
	/// </summary>
	public Brimeto.Vce.Data.Results.ComputationEngine.PhotoStationSetupResult GetPhotoStationSetup(uint d)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> value = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (photoStationSetups.TryGetValue(d, out value))
		{
			foreach (Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult item in value)
			{
				Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult obj = item;
				if (obj is Brimeto.Vce.Data.Results.ComputationEngine.PhotoStationSetupResult pSResult)
				{
					return pSResult;
				}
			}
			return null;
		}
		return null;
	}

	public Brimeto.Vce.Data.Results.ComputationEngine.BearingMean GetBearingMean(uint d, uint e)
	{
		// Serial 0 is rejected for either point before any lookup is made.
		if (d == 0 || e == 0)
		{
			throw new ArgumentException();
		}
		return (Brimeto.Vce.Data.Results.ComputationEngine.BearingMean)ProcessState.GetCachedCalculateFeatureObject(Brimeto.Vce.Data.RawData.RawDataKey.Observations.Azimuth, d, FindPoint(d), e, FindPoint(e));
	}

	/// <summary>
	/// The bearing is turned into an azimuth, passed through the CSD grid-to-coordinate azimuth
	/// conversion, and turned back into a bearing.
	/// </summary>
	internal double ConvertBearingToGridBearing(double d)
	{
		double num = Reductions.ConvertBearingToAzimuth(d);
		num = Transformer.CSD.GridAzimuthToCoordinateAzimuth(num);
		return Reductions.ConvertAzimuthToBearing(num);
	}

	internal List<Brimeto.Vce.Data.RawData.RDAzimuth> GetStationAzimuths(uint d)
	{
		List<Brimeto.Vce.Data.RawData.RDAzimuth> list = new List<Brimeto.Vce.Data.RawData.RDAzimuth>();
		foreach (Brimeto.Vce.Data.RawData.RDTotalStation stationsAt in RawDataCache.GetStationsAt(Brimeto.Vce.Data.RawData.RawDataKey.Stations.TSStation, d))
		{
			list.AddRange(stationsAt.Azimuths);
		}
		return list;
	}

	internal void GetTotalStationCounts(out int d, out int e, out int t)
	{
		BoundsCalculator.CountStations(knownPoints.Values, out d, out e, out t);
	}

	internal void GetPendingStationCounts(out int d, out int e, out int t)
	{
		BoundsCalculator.CountStations(pendingStationRecords.Values, out d, out e, out t);
	}

	internal CoordinateComponent FindTotalStation(uint d)
	{
		if (knownPoints.TryGetValue(d, out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// The cache filter is switched to d for the scan and put back afterwards.
	/// </summary>
	private void LoadObservedStations(Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics d)
	{
		Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics characteristic = RawDataCache.Characteristic;
		RawDataCache.Characteristic = d;
		RawDataSideShots rawDataSideShots = new RawDataSideShots(RawDataCache);
		ArrayList arrayList = new ArrayList(RawDataCache.IRawDataAccess.AllOccupiedPoints);
		// The first point of each trajectory is treated as an occupied station as well.
		foreach (Brimeto.Vce.Data.GNSSData.Trajectory current in ActiveProject.GetMemberContainer(Brimeto.Vce.Interfaces.Client.MandatoryContainers.Trajectories).OfType<Brimeto.Vce.Data.GNSSData.Trajectory>())
		{
			arrayList.Add(current.Point1.SerialNumber);
		}
		foreach (uint item in arrayList)
		{
			GetOrCreateStation(item);
			foreach (uint observedPointsFrom in RawDataCache.GetObservedPointsFrom(item))
			{
				// Non-side-shot points become stations. A side shot gets a plain component only if
				// neither entry table holds it yet.
				if (!rawDataSideShots.IsSideShot(observedPointsFrom))
				{
					GetOrCreateStation(observedPointsFrom);
				}
				else if (!SecondaryEntries.ContainsKey(observedPointsFrom) && !PrimaryEntries.ContainsKey(observedPointsFrom))
				{
					CoordinateComponent bn2 = new CoordinateComponent(observedPointsFrom, compEngine.GetDefaultLabel(observedPointsFrom), Transformer.ITransformer, PointStore);
					RegisterUpdatedPoint(bn2);
				}
			}
		}
		RawDataCache.Characteristic = characteristic;
	}

	private void ApplyComputeRequests(Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics d)
	{
		Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics characteristic = RawDataCache.Characteristic;
		RawDataCache.Characteristic = d;
		uint serialNumber = default(uint);
		foreach (Brimeto.Vce.Data.RawData.RawDataBase item in RawDataCache.IRawDataAccess.AllRawData)
		{
			if (!(item is Brimeto.Vce.Data.RawData.IRequestComputeStation requestComputeStation) || !requestComputeStation.RequestCompute)
			{
				continue;
			}
			serialNumber = RawDataCache.IRawDataAccess.FindPoint((Brimeto.Vce.Data.RawData.IPointIDProvider)item).SerialNumber;
			GetOrCreateStation(serialNumber);
		}
		RawDataCache.Characteristic = characteristic;
	}

	/// <summary>
	/// Any pending record for d is removed first, even when a known station is returned. A pending
	/// record that is not yet known is reused rather than rebuilt.
	/// </summary>
	internal CoordinateComponent GetOrCreateStation(uint d)
	{
		CoordinateComponent value = null;
		if (pendingStationRecords.ContainsKey(d))
		{
			value = pendingStationRecords[d];
			pendingStationRecords.Remove(d);
		}
		CoordinateComponent bn2 = FindTotalStation(d);
		if (bn2 != null)
		{
			return bn2;
		}
		if (value != null)
		{
			bn2 = value;
		}
		else
		{
			bn2 = new CoordinateComponent(d, compEngine.GetDefaultLabel(d), Transformer.ITransformer, PointStore);
		}
		// Dictionary.Add throws if PrimaryEntries already holds this point number.
		PrimaryEntries.Add(bn2.PointNumber, bn2);
		return bn2;
	}
}

/*
 * Drives the station stage of a reduction and keeps lookups of stations and setup results.
 * ProcessRawData walks StationPointPairs for one stage, either checking and reducing total station
 * setups or deriving points by another method, and reports whether anything was counted. Station
 * records come from GetOrCreateStation, which takes a pending record, returns a known station, or
 * builds a new CoordinateComponent and enters it in PrimaryEntries. LoadObservedStations and
 * ApplyComputeRequests feed GetOrCreateStation while the raw data cache filter is swapped for the
 * scan. Setup results are kept in per-serial lists, total station results and photo station
 * results apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Data.VclData;

internal partial class BacksightReducer
{
	private bool ProcessRawData(ErrorCodes stage)
	{
		// index is the position in the list, passCount the entries counted so far in this pass, totalCount the
		// running total checked at the end.
		int index = 0;
		int passCount = 0;
		int totalCount = 0;
		List<RawDataEntry> pairs = StationPointPairs;
		bool setupValid = default(bool);
		foreach (RawDataEntry entry in pairs)
		{
			// Only the TotalStation stage checks setups, and setupValid is cleared for each entry
			// so one entry's result never carries over to the next.
			if (stage == ErrorCodes.TotalStation)
			{
				setupValid = false;
				if (entry.Station is Brimeto.Vce.Data.RawData.RDTotalStation)
				{
					Brimeto.Vce.Data.RawData.RDTotalStation totalStation = (Brimeto.Vce.Data.RawData.RDTotalStation)(object)entry.Station;
					// A station whose serial is in RemovedPointSerials is skipped with continue,
					// which also skips the progress check, the end-of-list check and the index
					// increment below.
					if (RemovedPointSerials.Contains(((Brimeto.Vce.Data.RawData.RawDataBase)totalStation).SerialNumber))
					{
						continue;
					}
					switch (totalStation.SetupType)
					{
					case Brimeto.Vce.Data.RawData.SetupType.TwoPoint:
						setupValid = StationOrientation.IsSetupTypeOneValid(this, entry.Point, totalStation);
						break;
					case Brimeto.Vce.Data.RawData.SetupType.ThreePoint:
						setupValid = StationOrientation.IsSetupTypeTwoValid(this, entry.Point, totalStation);
						break;
					case Brimeto.Vce.Data.RawData.SetupType.ThreeSlope:
					case Brimeto.Vce.Data.RawData.SetupType.TwoPlaneAngle:
						setupValid = TotalStationSetupCalculator.ComputeSetup(this, entry.Point, totalStation);
						break;
					case Brimeto.Vce.Data.RawData.SetupType.Resection:
						// A resection with more than one backsight point is computed outright when
						// its point has neither a known horizontal position nor a primary CSD
						// component, and otherwise checked the same way as ThreePoint. With one or
						// no backsight point it is checked the same way as TwoPoint.
						if (RawDataCache.GetBacksightPoints(totalStation).Count > 1)
						{
							if (!entry.Point.IsHorizontalKnown && !Adjuster.HasPrimaryComponent(entry.Point.PointNumber, Brimeto.Vce.Coordinates.CoordSystem.CSD))
							{
								setupValid = TotalStationSetupCalculator.ComputeSetup(this, entry.Point, totalStation);
							}
							else
							{
								setupValid = StationOrientation.IsSetupTypeTwoValid(this, entry.Point, totalStation);
							}
						}
						else
						{
							setupValid = StationOrientation.IsSetupTypeOneValid(this, entry.Point, totalStation);
						}
						break;
					// A benchmark setup leaves setupValid false, so it is never reduced or counted.
					case Brimeto.Vce.Data.RawData.SetupType.Benchmark:
						break;
					}
					// A valid setup is counted even when its serial is pending; only the reduction
					// of its observations is skipped then.
					if (setupValid)
					{
						if (!PendingStationSerials.Contains(((Brimeto.Vce.Data.RawData.RawDataBase)totalStation).SerialNumber))
						{
							ReduceTotalStationObservations(totalStation);
						}
						passCount++;
					}
				}
			}
			else
			{
				// An entry in these stages counts whenever its point's horizontal position is
				// known after the call, including a point that was known before. A stage not
				// listed here makes no call but still counts known points.
				switch (stage)
				{
				case ErrorCodes.RtkVector:
					HasRtkVectorObservations(entry.Point);
					break;
				case ErrorCodes.Intersection:
					IntersectionDeriver.DerivePoint(this, entry.Point);
					break;
				case ErrorCodes.Backsight:
					DeriveBacksightPoints(entry.Point);
					break;
				case ErrorCodes.Laser:
					HasLaserObservations(entry.Point);
					break;
				case ErrorCodes.GroundVector:
					HasGroundVectorObservations(entry.Point);
					break;
				}
				if (entry.Point.IsHorizontalKnown)
				{
					passCount++;
				}
			}
			// Progress is reported at index 100, 200 and so on, never at index 0.
			if (index > 0 && index % 100 == 0)
			{
				ComputeProgress(0);
			}
			// On the entry whose index is Count - 1, the pass count is added to the total. A
			// nonzero count also sets index to -1 and passCount to zero, so the increment below
			// leaves index at 0. For example, with 3 pairs and 2 counted, totalCount becomes 2 and
			// index returns to 0.
			if (pairs.Count == index + 1)
			{
				totalCount += passCount;
				if (passCount != 0)
				{
					index = -1;
					passCount = 0;
				}
			}
			index++;
		}
		// True only when an end-of-list check added a nonzero count.
		return totalCount != 0;
	}

	/// <summary>
	/// Results are grouped by station setup serial. The list is created on first use and keeps
	/// every result in the order it arrives, duplicates included.
	/// </summary>
	public void AddTotalStationSetup(Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult setupResult)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> results = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (!stationResults.TryGetValue(setupResult.StationSetupSerialNumber, out results))
		{
			stationResults[setupResult.StationSetupSerialNumber] = results = new List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>();
		}
		results.Add(setupResult);
	}

	/// <summary>
	/// Returns the first TotalStationSetupResult recorded for the serial. Returns null when the
	/// serial has no entry or when none of its results has that type.
	/// </summary>
	public Brimeto.Vce.Data.Results.ComputationEngine.TotalStationSetupResult GetTotalStationSetup(uint stationSetupSerial)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> results = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (stationResults.TryGetValue(stationSetupSerial, out results))
		{
			foreach (Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult result in results)
			{
				Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult setupResult = result;
				if (setupResult is Brimeto.Vce.Data.Results.ComputationEngine.TotalStationSetupResult tSResult)
				{
					return tSResult;
				}
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Same grouping as AddTotalStationSetup but in photoStationSetups, so photo and total station
	/// results for one serial stay apart.
	/// </summary>
	public void AddPhotoStationSetup(Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult setupResult)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> results = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (!photoStationSetups.TryGetValue(setupResult.StationSetupSerialNumber, out results))
		{
			photoStationSetups[setupResult.StationSetupSerialNumber] = results = new List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>();
		}
		results.Add(setupResult);
	}

	/// <summary>
	/// Returns the first PhotoStationSetupResult for the serial, or null when there is none.
	/// </summary>
	public Brimeto.Vce.Data.Results.ComputationEngine.PhotoStationSetupResult GetPhotoStationSetup(uint stationSetupSerial)
	{
		List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> results = default(List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult>);
		if (photoStationSetups.TryGetValue(stationSetupSerial, out results))
		{
			foreach (Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult result in results)
			{
				Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult setupResult = result;
				if (setupResult is Brimeto.Vce.Data.Results.ComputationEngine.PhotoStationSetupResult pSResult)
				{
					return pSResult;
				}
			}
			return null;
		}
		return null;
	}

	public Brimeto.Vce.Data.Results.ComputationEngine.BearingMean GetBearingMean(uint stationSerial, uint targetSerial)
	{
		// A zero serial is rejected before any lookup.
		if (stationSerial == 0 || targetSerial == 0)
		{
			throw new ArgumentException();
		}
		// The cached azimuth object is keyed by both serials and their points. The direct cast
		// throws if that object is of another type.
		return (Brimeto.Vce.Data.Results.ComputationEngine.BearingMean)ProcessState.GetCachedCalculateFeatureObject(Brimeto.Vce.Data.RawData.RawDataKey.Observations.Azimuth, stationSerial, FindPoint(stationSerial), targetSerial, FindPoint(targetSerial));
	}

	/// <summary>
	/// Works in azimuth form: the bearing becomes an azimuth, goes through the CSD transformer's
	/// grid-to-coordinate azimuth conversion, and is turned back into a bearing.
	/// </summary>
	internal double ConvertBearingToGridBearing(double bearing)
	{
		double azimuth = Reductions.ConvertBearingToAzimuth(bearing);
		azimuth = Transformer.CSD.GridAzimuthToCoordinateAzimuth(azimuth);
		return Reductions.ConvertAzimuthToBearing(azimuth);
	}

	internal List<Brimeto.Vce.Data.RawData.RDAzimuth> GetStationAzimuths(uint pointNumber)
	{
		List<Brimeto.Vce.Data.RawData.RDAzimuth> azimuths = new List<Brimeto.Vce.Data.RawData.RDAzimuth>();
		// Azimuths from every total station setup at the point are joined in one list, which is
		// empty when there is no such setup.
		foreach (Brimeto.Vce.Data.RawData.RDTotalStation station in RawDataCache.GetStationsAt(Brimeto.Vce.Data.RawData.RawDataKey.Stations.TSStation, pointNumber))
		{
			azimuths.AddRange(station.Azimuths);
		}
		return azimuths;
	}

	internal void GetTotalStationCounts(out int planCount, out int heightCount, out int verticalCount)
	{
		// These counts come from known stations, while GetPendingStationCounts counts pending
		// records.
		BoundsCalculator.CountStations(knownPoints.Values, out planCount, out heightCount, out verticalCount);
	}

	internal void GetPendingStationCounts(out int planCount, out int heightCount, out int verticalCount)
	{
		BoundsCalculator.CountStations(pendingStationRecords.Values, out planCount, out heightCount, out verticalCount);
	}

	internal CoordinateComponent FindTotalStation(uint pointNumber)
	{
		if (knownPoints.TryGetValue(pointNumber, out var station))
		{
			return station;
		}
		return null;
	}

	/// <summary>
	/// The cache filter is switched to scanFilter for the scan and put back afterwards.
	/// </summary>
	private void LoadObservedStations(Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics scanFilter)
	{
		Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics characteristic = RawDataCache.Characteristic;
		RawDataCache.Characteristic = scanFilter;
		RawDataSideShots rawDataSideShots = new RawDataSideShots(RawDataCache);
		// Trajectory start points are added as occupied points so that they also get station
		// records. A point can appear from both sources.
		ArrayList occupiedPoints = new ArrayList(RawDataCache.IRawDataAccess.AllOccupiedPoints);
		foreach (Brimeto.Vce.Data.GNSSData.Trajectory trajectory in ActiveProject.GetMemberContainer(Brimeto.Vce.Interfaces.Client.MandatoryContainers.Trajectories).OfType<Brimeto.Vce.Data.GNSSData.Trajectory>())
		{
			occupiedPoints.Add(trajectory.Point1.SerialNumber);
		}
		foreach (uint occupiedPoint in occupiedPoints)
		{
			GetOrCreateStation(occupiedPoint);
			foreach (uint observedPoint in RawDataCache.GetObservedPointsFrom(occupiedPoint))
			{
				// A side shot gets no station. If it is in neither entry table, it is registered
				// as a plain updated point instead.
				if (!rawDataSideShots.IsSideShot(observedPoint))
				{
					GetOrCreateStation(observedPoint);
				}
				else if (!SecondaryEntries.ContainsKey(observedPoint) && !PrimaryEntries.ContainsKey(observedPoint))
				{
					CoordinateComponent sideShotPoint = new CoordinateComponent(observedPoint, compEngine.GetDefaultLabel(observedPoint), Transformer.ITransformer, PointStore);
					RegisterUpdatedPoint(sideShotPoint);
				}
			}
		}
		RawDataCache.Characteristic = characteristic;
	}

	private void ApplyComputeRequests(Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics scanFilter)
	{
		Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics characteristic = RawDataCache.Characteristic;
		RawDataCache.Characteristic = scanFilter;
		uint serialNumber = default(uint);
		foreach (Brimeto.Vce.Data.RawData.RawDataBase rawData in RawDataCache.IRawDataAccess.AllRawData)
		{
			// Only raw data that asks for a station compute is used; its point is looked up and
			// given a station record.
			if (!(rawData is Brimeto.Vce.Data.RawData.IRequestComputeStation requestComputeStation) || !requestComputeStation.RequestCompute)
			{
				continue;
			}
			serialNumber = RawDataCache.IRawDataAccess.FindPoint((Brimeto.Vce.Data.RawData.IPointIDProvider)rawData).SerialNumber;
			GetOrCreateStation(serialNumber);
		}
		// Restores the filter saved at the start, so later cache reads use it again.
		RawDataCache.Characteristic = characteristic;
	}

	/// <summary>
	/// Any pending record for pointNumber is removed first, even when a known station is returned. A pending
	/// record that is not yet known is reused rather than rebuilt.
	/// </summary>
	internal CoordinateComponent GetOrCreateStation(uint pointNumber)
	{
		CoordinateComponent pending = null;
		if (pendingStationRecords.ContainsKey(pointNumber))
		{
			pending = pendingStationRecords[pointNumber];
			pendingStationRecords.Remove(pointNumber);
		}
		CoordinateComponent station = FindTotalStation(pointNumber);
		if (station != null)
		{
			return station;
		}
		if (pending != null)
		{
			station = pending;
		}
		else
		{
			station = new CoordinateComponent(pointNumber, compEngine.GetDefaultLabel(pointNumber), Transformer.ITransformer, PointStore);
		}
		// Only stations that are not already known reach this line, and they are entered in
		// PrimaryEntries keyed by point number.
		PrimaryEntries.Add(station.PointNumber, station);
		return station;
	}
}

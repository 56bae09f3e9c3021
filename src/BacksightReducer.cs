/*
 * Holds the shared state for one backsight reduction pass: a raw data cache, a coordinate registry
 * built from the input coordinates, the traverse container, and point-serial dictionaries of known
 * points and pending station records. The constructor checks its inputs and wires these parts
 * together. CollectTraverseStations strips traverse-adjusted coordinates from points that no
 * adjusted traverse keeps, and queues the stations still to be solved. Progress is reported
 * through the engine's progress bar, which throws when the user cancels. The properties expose
 * this state and build the reductions object and the bounds calculator lazily, once each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Geodetic.Reductions;
using Brimeto.SCS900.Data.VclData;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.Settings;
using Brimeto.Vce.Interfaces.Core;
using Brimeto.Vce.Interfaces.ProgressBar;
using Brimeto.Vce.Interfaces.Units;

internal partial class BacksightReducer
{
	private const int ProgressScale = 100;

	private ErrorCodes currentStage;

	private Transformer transformer;

	private RawDataCache rawDataCache;

	private IComputationEngine previousHandler;

	private CompEngine compEngine;

	private IUnits units;

	private CompResultBlockBase.ProcessData processData;

	private IReductions reductions;

	private CoordinateRegistry PointStore;

	/// <summary>
	/// Every dictionary here is keyed by point serial number.
	/// </summary>
	private Dictionary<uint, List<PointDerivationEvent>> DerivationEventsByPoint = new Dictionary<uint, List<PointDerivationEvent>>();

	private Dictionary<uint, List<IStationSetupResult>> stationResults = new Dictionary<uint, List<IStationSetupResult>>();

	private Dictionary<uint, List<IStationSetupResult>> photoStationSetups = new Dictionary<uint, List<IStationSetupResult>>();

	/// <summary>
	/// Exposed as PrimaryEntries; together with pendingStationRecords (SecondaryEntries), its count
	/// forms the progress denominator.
	/// </summary>
	private Dictionary<uint, CoordinateComponent> knownPoints = new Dictionary<uint, CoordinateComponent>();

	private Dictionary<uint, CoordinateComponent> pendingStationRecords = new Dictionary<uint, CoordinateComponent>();

	private TraverseContainer TraverseContainer;

	/// <summary>
	/// Stays null until CollectTraverseStations runs; it then holds the intermediate station
	/// serials of the traverses being recomputed.
	/// </summary>
	private List<uint> RemovedPointSerials;

	private List<uint> PendingStationSerials;

	/// <summary>
	/// Starts at LevelII and is the value returned by DefaultCoordQuality.
	/// </summary>
	private CoordQuality currentQuality = CoordQuality.LevelII;

	private BoundsCalculator observationIndexCache;

	private static Func<RDTSObservation, bool> observationFilter;

	internal BacksightReducer(Transformer projectTransformer, CompEngine engine, IRawDataAccess rawDataAccess, SortedList inputCoordinates, TraverseContainer traverses, CompResultBlockBase.ProcessData resultData, IUnits projectUnits)
	{
		// A null in any of these six arguments throws, and the exception names no parameter.
		if (projectTransformer == null || engine == null || rawDataAccess == null || inputCoordinates == null || resultData == null || projectUnits == null)
		{
			throw new ArgumentNullException();
		}
		transformer = projectTransformer;
		compEngine = engine;
		processData = resultData;
		rawDataCache = new RawDataCache(rawDataAccess);
		TraverseContainer = traverses;
		units = projectUnits;
		// Wraps this instance and is exposed as ProcessState.
		previousHandler = new ProcessStateHost(this);
		PointStore = new CoordinateRegistry(inputCoordinates, projectTransformer.ITransformer);
		AddTiltOrientations();
	}

	/// <summary>
	/// Works in two passes. The first collects the point serials to keep from valid traverses with
	/// adjustment mode 1: AdjustedPoints for office-computed results, otherwise the points of the
	/// intermediate stations. The second clears TravAdjusted coordinates from every other station
	/// point of mode-0 traverses and queues their end stations and intermediates.
	/// </summary>
	private void CollectTraverseStations()
	{
		IConcordanceAccess concordance = compEngine.Project.Concordance;
		RemovedPointSerials = new List<uint>();
		PendingStationSerials = new List<uint>();
		List<uint> keptPointSerials = new List<uint>();
		foreach (Traverse traverse in TraverseContainer)
		{
			TraverseResult result = traverse.Result;
			// A traverse without a result, or with a nonzero status, adds nothing to the keep
			// list.
			if (result == null || traverse.Status != 0)
			{
				continue;
			}
			if ((int)traverse.AdjustmentMode != 1)
			{
				continue;
			}
			if (result.IsOfficeComputed)
			{
				uint serial = 0u;
				for (int i = 0; i < result.AdjustedPoints.Length; i++)
				{
					serial = result.AdjustedPoints[i];
					if (!keptPointSerials.Contains(serial))
					{
						keptPointSerials.Add(serial);
					}
				}
				continue;
			}
			foreach (uint intermediateStation in traverse.IntermediateStations)
			{
				RDStationBase station = (RDStationBase)concordance.Lookup(intermediateStation);
				Point point = RawDataCache.FindPoint(station);
				if (point != null && !keptPointSerials.Contains(point.SerialNumber))
				{
					keptPointSerials.Add(point.SerialNumber);
				}
			}
		}
		foreach (Traverse traverse in TraverseContainer)
		{
			// Computed is reset on every traverse before the status and mode filter is applied.
			traverse.Computed = false;
			if (traverse.Status != 0 || traverse.AdjustmentMode != 0)
			{
				continue;
			}
			foreach (RDStationBase station in traverse.Stations)
			{
				Point point = RawDataCache.FindPoint(station);
				if (point != null && !keptPointSerials.Contains(point.SerialNumber))
				{
					foreach (TravAdjusted adjusted in point.Coordinates.OfType<TravAdjusted>())
					{
						// Each TravAdjusted entry is removed from the registry first; all entries
						// of that type are then dropped from the point itself after the loop ends.
						PointStore.RemoveCoordinate2(point.SerialNumber, adjusted);
					}
					point.RemoveCoordinatesByType(typeof(TravAdjusted));
				}
			}
			PendingStationSerials.Add(traverse.FirstStation.SerialNumber);
			// When the last station backsights the previous station, it is not queued.
			if (!traverse.LastStationBacksightsPreviousStation)
			{
				PendingStationSerials.Add(traverse.LastStation.SerialNumber);
			}
			RemovedPointSerials.AddRange(traverse.IntermediateStations);
		}
	}

	/// <summary>
	/// A nonzero value is passed straight through. For zero, progress is derived from counts:
	/// totals 3, 5 and 2 give 5, and a first pending count of 1 makes 6; with 10 known and 1
	/// pending record, 100*6/12 reports 50. The +1 keeps the divisor above zero, and nothing is
	/// reported while done is 0.
	/// </summary>
	internal void ComputeProgress(int progress)
	{
		if (progress != 0)
		{
			ReportProgress(progress);
			return;
		}
		GetTotalStationCounts(out var first, out var second, out var third);
		int done = first;
		done = Math.Max(done, second);
		done = Math.Max(done, third);
		GetPendingStationCounts(out first, out second, out third);
		done += first;
		if (done != 0)
		{
			ReportProgress(100 * done / (knownPoints.Count + pendingStationRecords.Count + 1));
		}
	}

	internal void ReportProgress(int progress)
	{
		// Does nothing when there is no progress bar; cancellation is checked before progress is
		// set.
		IProgressBarControl progressBar = compEngine.ProgressBarControl;
		if (progressBar != null)
		{
			if (compEngine.ProgressBarControl.Cancelled)
			{
				throw new ProgressBarCancelledException();
			}
			compEngine.ProgressBarControl.SetProgress(progress);
		}
	}

	internal ErrorCodes Stage
	{
		get
		{
			return currentStage;
		}
		set
		{
			currentStage = value;
		}
	}

	/// <summary>
	/// Relies on enum order: it is true while Stage comes before GeometricEnvironmentEstablished.
	/// </summary>
	internal bool IsPreFinalStage => Stage < ErrorCodes.GeometricEnvironmentEstablished;

	internal Dictionary<uint, CoordinateComponent> PrimaryEntries => knownPoints;

	/// <summary>
	/// Pairs each primary entry with every station at its point, skipping simple stations whose
	/// only observation is an RDCoordinate. A point whose only station is such a coordinate-only
	/// station still yields one pair, with a null station.
	/// </summary>
	internal List<RawDataEntry> StationPointPairs
	{
		get
		{
			List<RawDataEntry> pairs = new List<RawDataEntry>();
			foreach (CoordinateComponent entry in PrimaryEntries.Values)
			{
				ICollection stationsAt = RawDataCache.GetStationsAt(entry.PointNumber);
				bool added = false;
				if (stationsAt.Count > 0)
				{
					foreach (RDStationBase station in stationsAt)
					{
						if (station.RawDataKey == RawDataKey.Stations.SimpleStation && station.ObservationsUnsorted.Count == 1 && station.ObservationsUnsorted[0] is RDCoordinate)
						{
							continue;
						}
						pairs.Add(new RawDataEntry(station, entry));
						added = true;
					}
					if (added)
					{
						continue;
					}
				}
				pairs.Add(new RawDataEntry(null, entry));
			}
			return pairs;
		}
	}

	internal Dictionary<uint, CoordinateComponent> SecondaryEntries => pendingStationRecords;

	internal CoordinateRegistry Adjuster => PointStore;

	internal static Type[] GetRecomputedTypes()
	{
		return new Type[1] { typeof(Recomputed) };
	}

	internal Project ActiveProject => compEngine.Project;

	internal IUnits Units => units;

	internal Transformer Transformer => transformer;

	internal IComputationEngine ProcessState => previousHandler;

	internal IReductions Reductions
	{
		get
		{
			// Created on first access with default ReductionStyles, then reused.
			if (reductions == null)
			{
				reductions = Brimeto.Geodetic.Reductions.Factory.Create(default(ReductionStyles));
			}
			return reductions;
		}
	}

	internal RawDataCache RawDataCache => rawDataCache;

	internal CompSettings CompSettings => transformer.CompSettings;

	internal ComputationDefaultSettings DefaultSettings => transformer.ComputationDefaultSettings;

	internal List<ICompengineEvent> Events => ComputationResults.Events;

	internal bool HasCoordinateTransformationFailure
	{
		get
		{
			// Scans the whole event list on every call and stops at the first failure of either
			// type.
			foreach (ICompengineEvent compengineEvent in Events)
			{
				if (compengineEvent is CoordinateTransformationFailure || compengineEvent is CoordinateTransformationFailureOnPoint)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Matches the 100 scale that ComputeProgress uses.
	/// </summary>
	internal int ProgressMaximum => 100;

	private BoundsCalculator ObservationIndex
	{
		get
		{
			// Built once from PrimaryEntries on first access and never reset here.
			if (observationIndexCache == null)
			{
				observationIndexCache = new BoundsCalculator(PrimaryEntries);
			}
			return observationIndexCache;
		}
	}

	public CompResultBlockBase.ProcessData ComputationResults => processData;

	/// <summary>
	/// A new array, ordered LevelI to LevelVI, is built on every access.
	/// </summary>
	private CoordQuality[] QualityThresholds => new CoordQuality[6]
	{
		CoordQuality.LevelI,
		CoordQuality.LevelII,
		CoordQuality.LevelIII,
		CoordQuality.LevelIV,
		CoordQuality.LevelV,
		CoordQuality.LevelVI
	};

	public CoordQuality DefaultCoordQuality => currentQuality;
}

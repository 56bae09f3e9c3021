/*
 * Caches mean computation results for the observations between the two serial numbers MinSN and
 * MaxSN, with one dictionary per direction plus one for results that combine both directions, each
 * keyed by observation type. A static table maps each observation type to the MeanComputations
 * routine that reduces it, and InvokeComputation dispatches through it. The GetObservationList
 * methods fetch and filter the observations for a key, and the Compute methods then run the
 * routine and store the result. A null value stored under a key marks a pair and type that has no
 * usable observations.
 */
using System;
using Brimeto.Vce.Data.RawData;
using System.Collections;
using Brimeto.Vce.Utilities;
using Brimeto.Vce.Data.GNSSData;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.Construction;
using Brimeto.Vce.Coordinates;

using Brimeto.Vce.Base.Resources;
using Brimeto.Vce.Units;


namespace Brimeto.SCS900.Data.VclData
{
	internal class ComputationCache
	{
		/// <summary>
		/// Shared signature of every mean routine; observations holds the from-to set and
		/// reverseObservations the to-from set, which Compute and ComputeForStation pass as an
		/// empty list.
		/// </summary>
		public delegate Brimeto.Vce.Data.Results.ComputationEngine.CompResult ComputationHandler(
			BacksightReducer reducer,
			RDWrapper rawData,
			uint fromSerial,
			SurveyCoordinate fromCoordinate,
			uint toSerial,
			SurveyCoordinate toCoordinate,
			System.Collections.ICollection observations,
			System.Collections.ICollection reverseObservations);

		/// <summary>
		/// The two endpoint serial numbers; isReverse rejects any serial that is neither of them.
		/// </summary>
		private uint MinSN;
		private uint MaxSN;

		/// <summary>
		/// Observation lists fetched once per direction by getObservations and reused on every
		/// later call with the same direction, whatever the key.
		/// </summary>
		private IList forwardObservations;
		private IList reverseObservations;


		/// <summary>
		/// Forward, reverse and combined result tables; each is created lazily by its property, so
		/// code should read them through the properties, never the fields.
		/// </summary>
		private Hashtable forwardResultsCache;
		private Hashtable reverseResultsCache;
		private Hashtable stationStationResultsCache;

		private BacksightReducer reducer;
		private RDWrapper rdWrapper;

		public IDictionary PrimaryResults
		{
			get
			{
				if (forwardResultsCache == null)
				{
					forwardResultsCache = new Hashtable();
				}

				return forwardResultsCache;
			}
		}

		public IDictionary SecondaryResults
		{
			get
			{
				if (reverseResultsCache == null)
				{
					reverseResultsCache = new Hashtable();
				}

				return reverseResultsCache;
			}
		}

		public IDictionary DerivedResults
		{
			get
			{
				if (stationStationResultsCache == null)
				{
					stationStationResultsCache = new Hashtable();
				}

				return stationStationResultsCache;
			}
		}

		/// <summary>
		/// Observation type to ComputationHandler; only the six types registered in the static
		/// constructor can be computed.
		/// </summary>
		static private Hashtable ConstructionMethods = new Hashtable();

		static ComputationCache()
		{
			ConstructionMethods[RawDataKey.Observations.Azimuth]
				= new ComputationHandler(MeanComputations.ComputeBearingMean);

			ConstructionMethods[RawDataKey.Observations.TotalStation]
				= new ComputationHandler(MeanComputations.ComputeTotalStationMean);

			ConstructionMethods[RawDataKey.Observations.Laser]
				= new ComputationHandler(MeanComputations.ComputeLaserMean);

			ConstructionMethods[RawDataKey.Observations.Leveling]
				= new ComputationHandler(MeanComputations.ComputeLevellingMean);

			ConstructionMethods[RawDataKey.Observations.GroundVector]
				= new ComputationHandler(MeanComputations.ComputeGroundVectorMean);

			ConstructionMethods[RawDataKey.Observations.RTKVector]
				= new ComputationHandler(MeanComputations.ComputeGpsVectorMean);
		}

		/// <summary>
		/// Zero for either endpoint is rejected, so every later isReverse check can treat zero as
		/// invalid input.
		/// </summary>
		internal ComputationCache(
			uint minSN,
			uint maxSN,
			BacksightReducer reducer,
			RDWrapper rdWrapper)
		{
			if (minSN == 0u || maxSN == 0u)
			{
				throw new ArgumentNullException(StringResourceLocator.CoreDataVclData.ArgnullMinmax);
			}

			MinSN = minSN;
			MaxSN = maxSN;
			this.reducer = reducer;
			this.rdWrapper = rdWrapper;
		}

		/// <summary>
		/// Hashtable.Contains tests keys only, so this returns true for a key cached as null, which
		/// tells the caller the lookup was already done and found nothing.
		/// </summary>
		public bool ContainsResult(RawDataKey key, uint fromSN, uint toSN)
		{
			if (isReverse(fromSN, toSN))
			{
				return SecondaryResults.Contains(key);
			}
			else
			{
				return PrimaryResults.Contains(key);
			}
		}

		/// <summary>
		/// Derived results cover both directions, so the serial numbers are not used here.
		/// </summary>
		public bool ContainsDerivedResult(RawDataKey key, uint fromSN, uint toSN)
		{
			return DerivedResults.Contains(key);
		}

		/// <summary>
		/// Returns null both when the key is absent and when it was cached as null; use
		/// ContainsResult to tell these apart.
		/// </summary>
		public Brimeto.Vce.Data.Results.ComputationEngine.CompResult GetResult(RawDataKey key, uint fromSN, uint toSN)
		{
			if (isReverse(fromSN, toSN))
			{
				return (Brimeto.Vce.Data.Results.ComputationEngine.CompResult)SecondaryResults[key];
			}
			else
			{
				return (Brimeto.Vce.Data.Results.ComputationEngine.CompResult)PrimaryResults[key];
			}
		}

		/// <summary>
		/// The cached result is stored in one direction only; when it is direction-sensitive and
		/// does not match fromSN to toSN, a clone is inverted and returned, so the cached copy
		/// stays unchanged for later callers.
		/// </summary>
		public Brimeto.Vce.Data.Results.ComputationEngine.CompResult ResolveDerivedResult(RawDataKey key, uint fromSN, uint toSN)
		{
			Brimeto.Vce.Data.Results.ComputationEngine.CompResult result =
				(Brimeto.Vce.Data.Results.ComputationEngine.CompResult)DerivedResults[key];

			if (result == null)
			{
				return null;
			}

			IDirectionSensitiveResult directional = result as IDirectionSensitiveResult;

			if (directional == null || directional.IsDirection(fromSN, toSN))
			{
				return result;
			}

			result = (Brimeto.Vce.Data.Results.ComputationEngine.CompResult)directional.Clone();
			((IDirectionSensitiveResult)result).Invert();

			return result;
		}

		/// <summary>
		/// Computes from one-directional observations only, passing an empty reverse list, and
		/// stores the result in the forward or reverse table chosen by isReverse.
		/// </summary>
		public Brimeto.Vce.Data.Results.ComputationEngine.CompResult Compute(RawDataKey key, uint fromSN, SurveyCoordinate fromCoordinate, uint toSN, SurveyCoordinate toCoordinate, IList observations)
		{
			Brimeto.Vce.Data.Results.ComputationEngine.CompResult result
				= InvokeComputation(
					key,
					reducer,
					rdWrapper,
					fromSN, fromCoordinate,
					toSN, toCoordinate,
					observations,
					new ArrayList());

			getResultsToCache(fromSN, toSN)[key] = result;

			return result;
		}

		/// <summary>
		/// The computation gets the serial of the point FindPoint resolves for the station, while
		/// the cache slot is chosen from the station's own SerialNumber.
		/// </summary>
		public Brimeto.Vce.Data.Results.ComputationEngine.CompResult ComputeForStation(
			RawDataKey key,
			RDStationBase from,
			SurveyCoordinate fromCoordinate,
			uint toSN,
			SurveyCoordinate toCoordinate,
			IList observations)
		{
			Brimeto.Vce.Data.Results.ComputationEngine.CompResult result
				= InvokeComputation(
					key,
					reducer,
					rdWrapper,
					reducer.RawDataCache.FindPoint(from).SerialNumber,
					fromCoordinate,
					toSN,
					toCoordinate,
					observations,
					new ArrayList());

			getResultsToCache(from.SerialNumber, toSN)[key] = result;

			return result;
		}

		/// <summary>
		/// Returns null when there are no observations between the points or none of this type, and
		/// caches null for the key in the matching direction so ContainsResult reports it as
		/// already handled.
		/// </summary>
		public IList GetObservationList(RawDataKey key, uint fromSN, uint toSN, RawDataCache rdCache)
		{
			IList obs = getObservations(fromSN, toSN, rdCache);

			if (0 == obs.Count)
			{
				getResultsToCache(fromSN, toSN)[key] = null;
			}
			else
			{
				obs = filterObservationsByKey(obs, key);

				if (0 == obs.Count)
				{
					getResultsToCache(fromSN, toSN)[key] = null;
				}
				else
				{
					return obs;
				}
			}

			return null;
		}

		public IList GetObservationListForStation(RawDataKey key, RDStationBase station, uint toSN, RawDataCache rdCache)
		{
			IList obs = getObservations(station, toSN, rdCache);

			if (0 == obs.Count)
			{
				getResultsToCache(station.SerialNumber, toSN)[key] = null;
			}
			else
			{
				obs = filterObservationsByKey(obs, key);

				if (0 == obs.Count)
				{
					getResultsToCache(station.SerialNumber, toSN)[key] = null;
				}
				else
				{
					return obs;
				}
			}

			return null;
		}

		/// <summary>
		/// Combines both directions into one result; when nothing of this type exists, all three
		/// tables get null for the key so no later lookup in any direction recomputes it.
		/// </summary>
		public Brimeto.Vce.Data.Results.ComputationEngine.CompResult ComputeCached(
			RawDataKey key,
			uint fromSN,
			SurveyCoordinate fromCoordinate,
			uint toSN,
			SurveyCoordinate toCoordinate,
			RawDataCache rdCache)
		{
			uint from = fromSN;
			uint to = toSN;
			RawDataCache rdc = rdCache;

			IList forwardObs;
			IList reverseObs;

			getObservationsBetween(from, to, rdc, out forwardObs, out reverseObs);

			// First check covers no observations at all; the second, after filtering, covers
			// observations that exist but are all of other types.
			if (0 == forwardObs.Count && 0 == reverseObs.Count)
			{
				SecondaryResults[key] = null;
				PrimaryResults[key] = null;
				DerivedResults[key] = null;
				return null;
			}

			forwardObs = filterObservationsByKey(forwardObs, key);

			reverseObs = filterObservationsByKey(reverseObs, key);

			if (0 == forwardObs.Count && 0 == reverseObs.Count)
			{
				SecondaryResults[key] = null;
				PrimaryResults[key] = null;
				DerivedResults[key] = null;
				return null;
			}

			Brimeto.Vce.Data.Results.ComputationEngine.CompResult result
				= InvokeComputation(
					key,
					reducer,
					rdWrapper,
					fromSN, fromCoordinate,
					toSN, toCoordinate,
					forwardObs,
					reverseObs);

			// Only the derived table is written here; the forward and reverse tables keep whatever
			// they held before.
			DerivedResults[key] = result;

			return result;
		}

		public Brimeto.Vce.Data.Results.ComputationEngine.CompResult ComputeCachedForStations(
			RawDataKey key,
			RDStationBase fromPt,
			SurveyCoordinate fromCoordinate,
			RDStationBase toPt,
			SurveyCoordinate toCoordinate,
			RawDataCache rdCache)
		{
			// Stations are resolved to points first so both the observation split and the
			// computation work on point serial numbers.
			Brimeto.Vce.Coordinates.Point from = reducer.RawDataCache.FindPoint(fromPt);
			Brimeto.Vce.Coordinates.Point to = reducer.RawDataCache.FindPoint(toPt);
			RawDataCache rdc = rdCache;

			IList forwardObs;
			IList reverseObs;

			getObservationsBetween(
				from.SerialNumber,
				to.SerialNumber,
				rdc,
				out forwardObs,
				out reverseObs);

			if (0 == forwardObs.Count && 0 == reverseObs.Count)
			{
				SecondaryResults[key] = null;
				PrimaryResults[key] = null;
				DerivedResults[key] = null;
				return null;
			}

			forwardObs = filterObservationsByKey(forwardObs, key);

			reverseObs = filterObservationsByKey(reverseObs, key);

			if (0 == forwardObs.Count && 0 == reverseObs.Count)
			{
				SecondaryResults[key] = null;
				PrimaryResults[key] = null;
				DerivedResults[key] = null;
				return null;
			}

			Brimeto.Vce.Data.Results.ComputationEngine.CompResult result
				= InvokeComputation(
					key,
					reducer,
					rdWrapper,
					from.SerialNumber, fromCoordinate, to.SerialNumber, toCoordinate,
					forwardObs, reverseObs);

			DerivedResults[key] = result;

			return result;
		}

		/// <summary>
		/// An unregistered key makes the Hashtable lookup return null, and invoking that null
		/// delegate throws NullReferenceException.
		/// </summary>
		static public Brimeto.Vce.Data.Results.ComputationEngine.CompResult InvokeComputation(
			RawDataKey key,
			BacksightReducer reducer,
			RDWrapper rdWrapper,
			uint fromSN,
			SurveyCoordinate fromCoordinate,
			uint toSN,
			SurveyCoordinate toCoordinate,
			ICollection obs,
			ICollection reverseObs)
		{
			return ((ComputationHandler)ConstructionMethods[key])(
				reducer,
				rdWrapper,
				fromSN,
				fromCoordinate,
				toSN,
				toCoordinate,
				obs,
				reverseObs
				);
		}

		/// <summary>
		/// The first call per direction fixes the cached list; later calls ignore fromSN, toSN and
		/// rdCache for that direction.
		/// </summary>
		private IList getObservations(uint fromSN, uint toSN, RawDataCache rdCache)
		{
			bool reverse = isReverse(fromSN, toSN);

			if (false == reverse)
			{
				if (null == forwardObservations)
				{
					forwardObservations = rdCache.GetObservationsFromTo(fromSN, toSN);
				}

				return forwardObservations;
			}
			else
			{
				if (null == reverseObservations)
				{
					reverseObservations = rdCache.GetObservationsFromTo(fromSN, toSN);
				}

				return reverseObservations;
			}
		}

		/// <summary>
		/// Each observation goes to forwardObs when the point FindPoint resolves for it has serial
		/// toSN, and otherwise to reverseObs, so every observation returned by
		/// GetObservationsBetween lands in exactly one list.
		/// </summary>
		private void getObservationsBetween(
			uint fromSN,
			uint toSN,
			RawDataCache rawDataCache,
			out IList forwardObs,
			out IList reverseObs)
		{
			forwardObs = new ArrayList();
			reverseObs = new ArrayList();

			foreach (RDGenericObs obs in rawDataCache.GetObservationsBetween(fromSN, toSN))
			{
				if (rawDataCache.FindPoint(obs).SerialNumber == toSN)
				{
					forwardObs.Add(obs);
				}
				else
				{
					reverseObs.Add(obs);
				}
			}
		}

		private IList getObservations(RDStationBase fromPt, uint toSN, RawDataCache rdCache)
		{
			bool reverse = isReverse(fromPt.SerialNumber, toSN);

			if (false == reverse)
			{
				if (null == forwardObservations)
				{
					forwardObservations = rdCache.GetObservationsFromTo(fromPt, toSN);
				}

				return forwardObservations;
			}
			else
			{
				if (null == reverseObservations)
				{
					reverseObservations = rdCache.GetObservationsFromTo(fromPt, toSN);
				}
				return reverseObservations;
			}
		}

		/// <summary>
		/// Same per-direction caching as the serial overloads, and it shares the same two fields
		/// with them, so whichever overload runs first fills the list.
		/// </summary>
		private IList getObservations(RDStationBase fromPt, RDStationBase toPt, RawDataCache rdCache)
		{
			bool reverse = isReverse(fromPt.SerialNumber, toPt.SerialNumber);

			if (false == reverse)
			{
				if (null == forwardObservations)
				{
					forwardObservations = rdCache.GetObservationsFromTo(fromPt, toPt);
				}
				return forwardObservations;
			}
			else
			{
				if (null == reverseObservations)
				{
					reverseObservations = rdCache.GetObservationsFromTo(fromPt, toPt);
				}
				return reverseObservations;
			}
		}

		/// <summary>
		/// Builds a new list, leaving the input and the cached observation lists unmodified.
		/// </summary>
		private IList filterObservationsByKey(IList observations, RawDataKey dKey)
		{
			ArrayList result = new ArrayList();

			foreach (RDGenericObs obs in observations)
			{
				if (obs.RawDataKey == dKey)
				{
					result.Add(obs);
				}
			}

			return result;
		}

		/// <summary>
		/// With MinSN 5 and MaxSN 9: (5,9) and (5,5) and (9,9) are forward and return false, (9,5)
		/// returns true, and any serial other than 5 or 9 throws.
		/// </summary>
		private bool isReverse(uint fromSN, uint toSN)
		{
			if (0 == fromSN || 0 == toSN)
			{
				throw new System.Exception(StringResourceLocator.CoreDataVclData.SNMinMaxCheck);
			}

			if ((MinSN != fromSN && MaxSN != fromSN) || (MinSN != toSN && MaxSN != toSN))
			{
				throw new System.Exception(StringResourceLocator.CoreDataVclData.ForwardReverseCheck);
			}

			if (fromSN == toSN)
			{
				return false;
			}
			else if ((MinSN == fromSN) && (MaxSN == toSN))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Chooses the reverse table for a reverse pair and the forward table otherwise, throwing
		/// the same exceptions as isReverse for invalid serials.
		/// </summary>
		private IDictionary getResultsToCache(uint fromSN, uint toSN)
		{
			if (true == isReverse(fromSN, toSN))
			{
				return SecondaryResults;
			}
			else
			{
				return PrimaryResults;
			}
		}
	}
}

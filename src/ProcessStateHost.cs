/*
 * Serves a BacksightReducer's computation-engine requests by sending each one to a
 * ComputationCache chosen by the unordered pair of point serial numbers. Caches are created on
 * first request and kept for the life of this object. One RDWrapper, built when the first cache is
 * created, is shared by every cache. The compute methods first fetch the observations between the
 * two points and return null when there are none. The mean methods compute, then read the derived
 * result back from the cache. GetCachedCalculateFeatureObject returns a stored derived result when
 * there is one and computes only otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using Brimeto.SCS900.Data.VclData;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;

/// <summary>
/// The reducer's mean computations: one cache of results for each pair of points, computed from
/// the observations between them.
/// </summary>
internal class ProcessStateHost : IComputationEngine
{
    private readonly BacksightReducer reducer;
    private RDWrapper rdWrapper;
    /// <summary>
    /// Entries are keyed by the packed pair from GetCache and are only ever added, never removed.
    /// </summary>
    private readonly Dictionary<ulong, ComputationCache> caches = new Dictionary<ulong, ComputationCache>();

    public ProcessStateHost(BacksightReducer reducer)
    {
        this.reducer = reducer;
    }

    private ComputationCache GetCache(uint fromSN, uint toSN)
    {
        uint minSN = System.Math.Min(fromSN, toSN);
        uint maxSN = System.Math.Max(fromSN, toSN);
        // The smaller serial goes in the high 32 bits, so both directions share one cache: (7, 3)
        // and (3, 7) both give (3 << 32) | 7 = 12884901895.
        ulong pair = ((ulong)minSN << 32) | maxSN;
        ComputationCache cache;
        if (!caches.TryGetValue(pair, out cache))
        {
            // The wrapper is built from the settings and transformer the reducer holds at this
            // moment, and every later cache reuses it.
            if (rdWrapper == null)
            {
                rdWrapper = new RDWrapper(reducer.CompSettings, reducer.DefaultSettings, reducer.Transformer.ITransformer);
            }
            // The cache receives the ordered pair, not station and target, so the direction of the
            // sighting is passed again on each call.
            cache = new ComputationCache(minSN, maxSN, reducer, rdWrapper);
            caches[pair] = cache;
        }
        return cache;
    }

    public CompResult Compute(RawDataKey key, uint station, SurveyCoordinate stationCoordinate, uint target, SurveyCoordinate targetCoordinate)
    {
        ComputationCache cache = GetCache(station, target);
        IList observations = cache.GetObservationList(key, station, target, reducer.RawDataCache);
        // A null list means there are no observations between the points, and null is returned
        // without computing anything.
        if (observations == null)
        {
            return null;
        }
        return cache.Compute(key, station, stationCoordinate, target, targetCoordinate, observations);
    }

    public CompResult Solve(RawDataKey key, uint station, SurveyCoordinate stationCoordinate, uint target, SurveyCoordinate targetCoordinate)
    {
        // This overload does exactly what Compute does with the same arguments.
        return Compute(key, station, stationCoordinate, target, targetCoordinate);
    }

    public CompResult Solve(RawDataKey key, RDStationBase station, SurveyCoordinate stationCoordinate, uint target, SurveyCoordinate targetCoordinate)
    {
        ComputationCache cache = GetCache(station.SerialNumber, target);
        // When a station object is given, the ForStation variants are used, so the observations
        // come from that setup rather than from the serial number alone.
        IList observations = cache.GetObservationListForStation(key, station, target, reducer.RawDataCache);
        if (observations == null)
        {
            return null;
        }
        return cache.ComputeForStation(key, station, stationCoordinate, target, targetCoordinate, observations);
    }

    public CompResult Compute(RawDataKey key, RDStationBase station, SurveyCoordinate stationCoordinate, RDStationBase target, SurveyCoordinate targetCoordinate)
    {
        // This overload hands the raw-data cache to the computation cache, which fetches the
        // observations itself.
        return GetCache(station.SerialNumber, target.SerialNumber).ComputeCachedForStations(key, station, stationCoordinate, target, targetCoordinate, reducer.RawDataCache);
    }

    public CompResult ComputeMean(RawDataKey key, uint station, SurveyCoordinate stationCoordinate, uint target, SurveyCoordinate targetCoordinate)
    {
        ComputationCache cache = GetCache(station, target);
        // The computed result itself is not returned; a null result only stops the call, and
        // otherwise the mean stored as the derived result is read back.
        if (cache.ComputeCached(key, station, stationCoordinate, target, targetCoordinate, reducer.RawDataCache) == null)
        {
            return null;
        }
        return cache.ResolveDerivedResult(key, station, target);
    }

    public CompResult GetMean(RawDataKey key, uint station, SurveyCoordinate stationCoordinate, uint target, SurveyCoordinate targetCoordinate)
    {
        // Nothing is computed here: the result is whatever derived result the cache already holds
        // for this key and direction.
        return GetCache(station, target).ResolveDerivedResult(key, station, target);
    }

    public CompResult GetCachedCalculateFeatureObject(RawDataKey key, uint station, SurveyCoordinate stationCoordinate, uint target, SurveyCoordinate targetCoordinate)
    {
        ComputationCache cache = GetCache(station, target);
        // Checking first avoids recomputing a mean that the cache already has.
        if (cache.ContainsDerivedResult(key, station, target))
        {
            return cache.ResolveDerivedResult(key, station, target);
        }
        return ComputeMean(key, station, stationCoordinate, target, targetCoordinate);
    }
}

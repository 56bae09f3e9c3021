/*
 * Wraps an IRawDataAccess and serves observations, stations and points around a point serial
 * number, first passing raw lists through a status filter chosen by Characteristic. Most queries
 * memoize their filtered result in a per-query Hashtable keyed by point serial or by an
 * order-independent pair key, so repeated calls return the same ArrayList instance. Derived
 * queries such as observed points, occupied-and-observed points and HasObs build on the cached
 * observation lists, and all of them resolve points through the FindPoint cache. Setting
 * Characteristic discards every filter-dependent cache so later calls rebuild under the new mode;
 * the point cache survives because point lookup does not depend on status.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;

namespace Brimeto.SCS900.Data.VclData
{
  /// <summary>
  /// This class is just a cache to speed up finding observations on a 
  /// given <see cref="IRawDataFilter"/>, together with some helper functions. Its purpose is not to hold application or program state.
  /// </summary>
  public class RawDataCache
  {
    public RawDataCache(IRawDataAccess rawDataAccess)
    {
      // A null source fails at construction with an ArgumentException that has no parameter name
      // or message.
      if (rawDataAccess == null)
        throw new ArgumentException();

      dataAccess = rawDataAccess;
    }

    public FilterCharacteristics Characteristic
    {
      get { return characteristic; }
      // Any assignment, even of the current value, clears the filter-dependent caches, because
      // their contents were selected under the previous mode.
      set
      {
        characteristic = value;
        ResetCaches();
      }
    }

    public IRawDataAccess IRawDataAccess
    {
      get { return dataAccess; }
    }

    public ArrayList GetObservationsFrom(uint pointSerialNumber)
    {
      // A missing Hashtable key reads as null, so the list is built only on the first request; an
      // empty ArrayList is non-null and is kept as a valid cached answer.
      if (observationsFromCache[pointSerialNumber] == null)
      {
        // In EnabledAsCheckFallback mode the list from the data access is cached as returned,
        // without FilterByStatus; every other mode filters it.
        if (Characteristic == FilterCharacteristics.EnabledAsCheckFallback)
          observationsFromCache[pointSerialNumber] = dataAccess.GetObservationsFrom(pointSerialNumber);
        else
          observationsFromCache[pointSerialNumber] = FilterByStatus(dataAccess.GetObservationsFrom(pointSerialNumber));
      }
      return (ArrayList)observationsFromCache[pointSerialNumber];
    }

    public ArrayList GetObservationsTo(uint pointSerialNumber)
    {
      if (observationsToCache[pointSerialNumber] == null)
        observationsToCache[pointSerialNumber] = FilterByStatus(dataAccess.GetObservationsTo(pointSerialNumber));
      return (ArrayList)observationsToCache[pointSerialNumber];
    }

    public ArrayList GetObservationsBetween(uint pointASerial, uint pointBSerial)
    {
      // The key is the same for both argument orders, so the A-to-B and B-to-A calls share one
      // cache entry.
      string pairKey = MakePairKey(pointASerial, pointBSerial);

      if (observationsBetweenCache[pairKey] == null)
        observationsBetweenCache[pairKey] = FilterByStatus(dataAccess.GetObservationsBetween(pointASerial, pointBSerial));

      return (ArrayList)observationsBetweenCache[pairKey];
    }

    public RawDataBase GetRawData(uint observationSerial)
    {
      // The serial index is built lazily from all filtered raw data on first use; Hashtable.Add
      // throws if two items share a serial number.
      if (rawDataBySerial == null)
      {
        rawDataBySerial = new System.Collections.Hashtable();
        IList list = FilterByStatus(dataAccess.AllRawData);
        foreach (RawDataBase raw in list)
          rawDataBySerial.Add(raw.SerialNumber, raw);
      }
      // Returns null for a serial absent from the filtered set, including items dropped by the
      // current mode.
      return (RawDataBase)rawDataBySerial[observationSerial];
    }

    public ArrayList GetObservationsBetween(RDStationBase stationA, RDStationBase stationB)
    {
      // FindPoint throws if either station cannot be resolved to a point.
      Point pointA = this.FindPoint(stationA);
      Point pointB = this.FindPoint(stationB);
      ArrayList result = new ArrayList();

      // Of the observations between the two points, only those taken from one of the two given
      // station setups are kept, so other setups on the same points are excluded.
      foreach (RDGenericObs obs in this.GetObservationsBetween(pointA.SerialNumber, pointB.SerialNumber))
      {
        if (((RawDataBase)obs.Station).SerialNumber == ((RawDataBase)stationA).SerialNumber
          || ((RawDataBase)obs.Station).SerialNumber == ((RawDataBase)stationB).SerialNumber)
        {
          result.Add(obs);
        }
      }

      return result;
    }

    public ArrayList GetObservationsFromTo(uint From, uint To)
    {
      // Filtered but not cached; each call goes back to the data access.
      return FilterByStatus(dataAccess.GetObservationsFromTo(From, To));
    }

    public ArrayList GetObservationsFromTo(RDStationBase From, uint To)
    {
      ArrayList list = new ArrayList();

      // Takes the cached, filtered observations to point To and keeps those whose station has the
      // same serial number as From.
      foreach (RDGenericObs obs in this.GetObservationsTo(To))
      {
        if (((RawDataBase)From).SerialNumber == ((RawDataBase)obs.Station).SerialNumber)
        {
          list.Add(obs);
        }
      }
      return list;
    }

    public ArrayList GetObservationsFromTo(RDStationBase From, RDStationBase To)
    {
      return this.GetObservationsFromTo(From, this.FindPoint(To).SerialNumber);
    }

    public ArrayList GetObservedPointsFrom(uint pointSerialNumber)
    {
      if (observedPointsFromCache[pointSerialNumber] == null)
      {
        ArrayList points = new ArrayList();
        IList observationsFrom = this.GetObservationsFrom(pointSerialNumber);
        foreach (RDGenericObs obs in observationsFrom)
        {
          // The observation itself is resolved as the target point; duplicates are skipped, so the
          // list holds distinct serials in first-seen order.
          uint serial = this.FindPoint(obs).SerialNumber;
          if (!points.Contains(serial))
          {
            points.Add(serial);
          }
        }
        observedPointsFromCache[pointSerialNumber] = points;
      }
      return (ArrayList)observedPointsFromCache[pointSerialNumber];
    }

    public ArrayList GetObservedPointsTo(uint pointSerialNumber)
    {
      if (observedPointsToCache[pointSerialNumber] == null)
      {
        ArrayList points = new ArrayList();
        IList observationsTo = this.GetObservationsTo(pointSerialNumber);
        foreach (RDGenericObs obs in observationsTo)
        {
          // Here the observation's station is resolved, giving the occupied points that sighted
          // this point.
          uint serial = this.FindPoint(obs.Station).SerialNumber;
          if (!points.Contains(serial))
          {
            points.Add(serial);
          }
        }
        observedPointsToCache[pointSerialNumber] = points;
      }
      return (ArrayList)observedPointsToCache[pointSerialNumber];
    }

    public IDictionary AllRawAzimuths
    {
      get
      {
        if (rawAzimuths == null)
        {
          rawAzimuths = new System.Collections.Hashtable();
          foreach (DictionaryEntry entry in this.dataAccess.AllAzimuths)
          {
            // Keys are kept as they are; each value list is filtered under the current mode, and
            // the dictionary stays until Characteristic is set again.
            rawAzimuths[entry.Key] = FilterByStatus((ArrayList)entry.Value);
          }
        }
        return rawAzimuths;
      }
    }

    public ArrayList GetOccupiedAndObservedPoints(uint pointSerialNR)
    {
      object cached = this.occupiedAndObservedPointsCache[pointSerialNR];
      if (cached == null)
      {
        // Both directions are read unfiltered and merged, so FilterByStatus chooses between Ok and
        // Rejected over the union rather than per direction.
        IList observationsTo = this.dataAccess.GetObservationsTo(pointSerialNR);
        IList observationsFrom = this.dataAccess.GetObservationsFrom(pointSerialNR);
        ArrayList points = new ArrayList();
        ArrayList observations = new ArrayList((ICollection)observationsTo);
        observations.AddRange((ICollection)observationsFrom);
        ArrayList filtered = this.FilterByStatus(observations);
        foreach (RDGenericObs obs in filtered)
        {
          uint stationPointSerial = this.FindPoint(obs.Station).SerialNumber;
          uint observedPointSerial = this.FindPoint(obs).SerialNumber;
          // Picks the far end of each observation: a setup on 7 observing 9 gives 9, while a setup
          // on 4 observing 7 gives 4.
          uint otherSerial = (stationPointSerial == pointSerialNR) ? observedPointSerial : stationPointSerial;
          if (!points.Contains(otherSerial))
          {
            points.Add(otherSerial);
          }
        }
        this.occupiedAndObservedPointsCache[pointSerialNR] = points;
      }
      return (ArrayList)this.occupiedAndObservedPointsCache[pointSerialNR];
    }

    public ICollection GetStationsAt(RawDataKey key, uint pointSerialNR)
    {
      // Stations at the point are grouped by RawDataKey, each group a SortedList ordered by
      // station serial.
      Hashtable hashtable = (Hashtable)this.stationsAtCache[pointSerialNR];
      if (hashtable == null)
      {
        hashtable = new Hashtable();
        foreach (RawDataBase raw in this.FilterByStatus(this.dataAccess.GetData(pointSerialNR)))
        {
          if (raw is RDStationBase)
          {
            SortedList list = (SortedList)hashtable[((RDStationBase)raw).RawDataKey];
            if (list == null)
            {
              list = new SortedList();
              hashtable.Add(raw.RawDataKey, list);
            }
            // SortedList.Add throws if two stations in a group share a serial number.
            list.Add(raw.SerialNumber, raw);
          }
        }
      }
      // An unknown key yields an empty array rather than null, so callers can enumerate the result
      // directly.
      return hashtable.ContainsKey(key) ? ((SortedList)hashtable[key]).Values : new RDStationBase[0] as ICollection;
    }

    public ICollection GetStationsAt(uint pointSerialNR)
    {
      SortedList list = new SortedList();

      // Non-station items are dropped; the returned values are ordered by ascending serial number.
      foreach (RawDataBase raw in FilterByStatus(dataAccess.GetData(pointSerialNR)))
      {
        RDStationBase station;
        if ((station = (raw as RDStationBase)) != null)
        {
          list.Add(raw.SerialNumber, raw);
        }
      }
      return list.Values;
    }

    public ICollection GetBacksightPoints(RDTotalStation station)
    {
      Hashtable hashtable = new Hashtable();
      foreach (RDTSOrientation orientation in station.Orientations)
      {
        using (List<RDTSObservation>.Enumerator enumerator2 = orientation.BacksightObservations.GetEnumerator())
        {
          while (enumerator2.MoveNext())
          {
            bool rejected = false;
            RDTSObservation observation = enumerator2.Current;

            // Backsight observations are screened by the data access filters directly, not by
            // FilterByStatus; one failing filter rejects the observation.
            foreach (IRawDataFilter filter in dataAccess.Filters)
            {
              if (!filter.Passed(observation))
              {
                rejected = true;
                break;
              }
            }
            if (!rejected)
            {
              Point point = this.FindPoint(observation);
              if ((point != null) && !hashtable.ContainsKey(point.SerialNumber))
              {
                // Keyed by point serial to drop repeats; the values are those serials, in
                // Hashtable order rather than sorted.
                hashtable.Add(point.SerialNumber, point.SerialNumber);
              }
            }
          }
        }
      }
      return hashtable.Values;
    }

    public bool HasObs(RawDataKey key, uint pointSerialNR)
    {
      // Results are memoized per point and then per RawDataKey.
      Hashtable hashtable = (Hashtable)this.hasObsCache[pointSerialNR];
      if (hashtable == null)
      {
        hashtable = new Hashtable();
        this.hasObsCache.Add(pointSerialNR, hashtable);
      }
      if (!hashtable.ContainsKey(key))
      {
        bool found = false;
        // Searches the cached, filtered outgoing observations and then the incoming ones; the
        // answer is true if either holds an observation with the key.
        IList list = this.GetObservationsFrom(pointSerialNR);
        foreach (RDGenericObs obs in list)
        {
          if (((RawDataBase)obs).RawDataKey == key)
          {
            found = true;
            if (found)
            {
              break;
            }
          }
        }
        list = this.GetObservationsTo(pointSerialNR);
        foreach (RDGenericObs obs2 in list)
        {
          if (((RawDataBase)obs2).RawDataKey == key)
          {
            found = true;
            if (found)
            {
              break;
            }
          }
        }
        hashtable.Add(key, found);
      }
      return (bool)hashtable[key];
    }

    public bool HasObsFromPoint(uint pointSerialNR)
    {
      // True once at least one distinct point was observed from this point under the current
      // filter.
      return (GetObservedPointsFrom(pointSerialNR).Count > 0 ? true : false);
    }

    public Point FindPoint(RDPoint rdPt)
    {
      // Points are cached by the raw item's serial number, and ResetCaches does not clear this
      // cache.
      Point point = (Point)pointCache[((RawDataBase)rdPt).SerialNumber];
      if (point == null)
      {
        point = dataAccess.FindPoint((IPointIDProvider)rdPt);
        if (point == null)
        {
          // An unresolvable point raises a general Exception whose message is formatted from the
          // point ID.
          throw new Exception(string.Format(Strings.POINT_NR_NOT_FOUND, rdPt.PointID));
        }
        pointCache.Add(((RawDataBase)rdPt).SerialNumber, point);
      }
      return point;
    }

    private ArrayList FilterByStatus(IList list)
    {
      ArrayList okList = new ArrayList();
      ArrayList rejectedList = new ArrayList();
      foreach (RawDataBase raw in list)
      {
        RawDataStatus status;
        // Observations and stations carry a status; any other raw type is dropped from the result.
        if (raw is RDGenericObs)
        {
          status = (raw as RDGenericObs).Status;
        }
        else if ((raw as RDStationBase) != null)
        {
          status = (raw as RDStationBase).Status;
        }
        else
        {
          continue;
        }
        // Items whose status is neither Ok nor Rejected end up in neither list and are never
        // returned.
        if (status == RawDataStatus.Ok)
        {
          okList.Add(raw);
        }
        else if (status == RawDataStatus.Rejected)
        {
          rejectedList.Add(raw);
        }
      }
      // With 3 Ok and 2 Rejected, Enabled and EnabledAsCheckFallback return the 3 Ok items and
      // EnabledAsCheck returns the 2 Rejected; with 0 Ok, only the fallback mode returns the 2
      // Rejected.
      switch (Characteristic)
      {
        case RawDataCache.FilterCharacteristics.Enabled:
          if ((okList != null) && (okList.Count > 0))
          {
            return okList;
          }
          break;

        case RawDataCache.FilterCharacteristics.EnabledAsCheckFallback:
          if ((okList != null) && (okList.Count > 0))
          {
            return okList;
          }
          if ((rejectedList != null) && (rejectedList.Count > 0))
          {
            return rejectedList;
          }
          break;

        case RawDataCache.FilterCharacteristics.EnabledAsCheck:
          if ((rejectedList != null) && (rejectedList.Count > 0))
          {
            return rejectedList;
          }
          break;
      }
      // Any mode with nothing to return gets a new empty list, never null.
      return new ArrayList();
    }



    private static string MakePairKey(uint first, uint second)
    {
      // Smaller serial first, separated by a space: (12, 5) and (5, 12) both give "5 12".
      if (first >= second)
      {
        return second.ToString() + " " + first.ToString();
      }
      return first.ToString() + " " + second.ToString();
    }

    private void ResetCaches()
    {
      this.observationsBetweenCache = new System.Collections.Hashtable();
      this.observedPointsFromCache = new System.Collections.Hashtable();
      this.observedPointsToCache = new System.Collections.Hashtable();
      this.occupiedAndObservedPointsCache = new System.Collections.Hashtable();
      this.reservedCache1 = new System.Collections.Hashtable();
      this.reservedCache2 = new System.Collections.Hashtable();
      // The azimuth and serial-index caches are set to null instead of emptied, because their
      // getters rebuild them only when null.
      this.rawAzimuths = null;
      this.hasObsCache = new System.Collections.Hashtable();
      this.stationsAtCache = new System.Collections.Hashtable();
      this.reservedCache3 = new System.Collections.Hashtable();
      this.observationsToCache = new System.Collections.Hashtable();
      this.observationsFromCache = new System.Collections.Hashtable();
      this.rawDataBySerial = null;
    }

    private IRawDataAccess dataAccess;
    /// <summary>
    /// Default mode prefers Ok data and falls back to Rejected data when no Ok data exists.
    /// </summary>
    private RawDataCache.FilterCharacteristics characteristic = RawDataCache.FilterCharacteristics.EnabledAsCheckFallback;
    private System.Collections.Hashtable observationsToCache = new System.Collections.Hashtable();
    private System.Collections.Hashtable observationsFromCache = new System.Collections.Hashtable();
    private System.Collections.Hashtable observationsBetweenCache = new System.Collections.Hashtable();
    /// <summary>
    /// Null until GetRawData first builds it.
    /// </summary>
    private System.Collections.Hashtable rawDataBySerial;
    private System.Collections.Hashtable observedPointsFromCache = new System.Collections.Hashtable();
    private System.Collections.Hashtable observedPointsToCache = new System.Collections.Hashtable();
    private System.Collections.Hashtable occupiedAndObservedPointsCache = new System.Collections.Hashtable();
    private System.Collections.Hashtable reservedCache1 = new System.Collections.Hashtable();
    private System.Collections.Hashtable reservedCache2 = new System.Collections.Hashtable();
    private System.Collections.Hashtable rawAzimuths;
    private System.Collections.Hashtable hasObsCache = new System.Collections.Hashtable();
    /// <summary>
    /// Maps a raw item's serial number to its resolved Point; it is filled only by FindPoint.
    /// </summary>
    private System.Collections.Hashtable pointCache = new System.Collections.Hashtable();
    private System.Collections.Hashtable stationsAtCache = new System.Collections.Hashtable();
    private System.Collections.Hashtable reservedCache3 = new System.Collections.Hashtable();

    /// <summary>
    /// Selects which status group FilterByStatus returns.
    /// </summary>
    public enum FilterCharacteristics
    {
      /// <summary>
      /// Only Ok items; empty when there are none.
      /// </summary>
      Enabled,
      /// <summary>
      /// Ok items if any exist, otherwise Rejected items.
      /// </summary>
      EnabledAsCheckFallback,
      /// <summary>
      /// Only Rejected items; empty when there are none.
      /// </summary>
      EnabledAsCheck
    }
  }
}

/*
 * Walks every occupied point in a BacksightReducer's raw data cache, resolves its total station
 * and visits each target observed from it that has a secondary entry. Progress is reported every
 * ProgressMaximum stations and, separately, every ProgressMaximum targets.
 */
using System.Collections;

internal class ObservedPointProcessor
{

  public void ProcessOccupiedPoints( BacksightReducer appDataContext )
  {
    _appDataContext = appDataContext;

    int stationCount = 0;

    foreach (uint ptNumRaw in _appDataContext.RawDataCache.IRawDataAccess.AllOccupiedPoints)
    {
      TestWriteTheodoliteIndexPoint(_appDataContext.FindTotalStation( ptNumRaw ));

      stationCount ++;
      // With ProgressMaximum 10, progress is computed after stations 10, 20 and 30; a value of
      // zero makes the integer modulo throw.
      if (stationCount % _appDataContext.ProgressMaximum != 0)
      {
        continue;
      }

      _appDataContext.ComputeProgress(0);
    }
  }

  bool TestWriteTheodoliteIndexPoint( CoordinateComponent station )
  {
    IList ptNums = _appDataContext.RawDataCache.GetObservedPointsFrom( station.PointNumber );
    // The target count restarts at zero for each station.
    int targetCount = 0;
    foreach (uint ptNum in ptNums)
    {
      CoordinateComponent target;
      // Observed points without a secondary entry are skipped and do not count toward the progress
      // interval.
      if (!_appDataContext.SecondaryEntries.TryGetValue( ptNum, out target ))
      {
        continue;
      }

      TestWriteForTarget(station, target);

      targetCount ++;
      if (targetCount % _appDataContext.ProgressMaximum != 0)
      {
        continue;
      }

      _appDataContext.ComputeProgress(0);
    }
    return true;
  }


  void TestWriteForTarget(CoordinateComponent station, CoordinateComponent target)
  {
  }

  BacksightReducer _appDataContext;
}

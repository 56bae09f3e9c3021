/*
 * Accepts station items and items carrying any of ten observation-related keys, including level
 * runs. The keys it accepts cover those of the azimuth/station and level-run filters. The key
 * table is built once by the static constructor and shared by all instances.
 */
using System;
using Brimeto.Vce.Data.RawData;

internal class ObservationFilter : IRawDataFilter
{
    public ObservationFilter()
    {
    }

    /// <summary>
    /// The order of the keys only changes how soon IndexOf finds a match, not whether an item
    /// passes.
    /// </summary>
    static ObservationFilter()
    {
        var text = new RawDataKey[10];
        text[0] = RawDataKey.Observations.Azimuth;
        text[1] = RawDataKey.Observations.GroundVector;
        text[2] = RawDataKey.Observations.Laser;
        text[3] = RawDataKey.Miscellaneous.LevelRun;
        text[4] = RawDataKey.Observations.Leveling;
        text[5] = RawDataKey.Observations.Observation;
        text[6] = RawDataKey.Observations.RTKVector;
        text[7] = RawDataKey.Observations.TotalStation;
        text[8] = RawDataKey.Observations.MeanTurnedAngle;
        text[9] = RawDataKey.Observations.Photogrammetry;
        ObservationFilter.allowedKeys = text;
    }

    public static RawDataKey[] AllowedKeys
    {
        get { return ObservationFilter.allowedKeys; }
    }

    public bool Passed(RawDataBase rdBase)
    {
        // The station check short-circuits the lookup. For example, a non-station item keyed
        // TotalStation is found at index 7 and passes.
        return (rdBase is RDStationBase) ? true : (Array.IndexOf<RawDataKey>(ObservationFilter.allowedKeys, rdBase.RawDataKey) >= 0);
    }

    private static readonly RawDataKey[] allowedKeys;
}

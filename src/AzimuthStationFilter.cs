/*
 * Decides which raw data items pass: every station item, plus items whose key is azimuth or total
 * station. The key set is built once per type and shared by all instances.
 */
using System;
using Brimeto.Vce.Data.RawData;

internal class AzimuthStationFilter : IRawDataFilter
{
    public AzimuthStationFilter()
    {
    }

    static AzimuthStationFilter()
    {
        var text = new RawDataKey[2];
        text[0] = RawDataKey.Observations.Azimuth;
        text[1] = RawDataKey.Observations.TotalStation;
        AzimuthStationFilter.allowedKeys = text;
    }

    /// <summary>
    /// Returns the shared array itself, so a caller writing into it changes what every instance
    /// accepts.
    /// </summary>
    public static RawDataKey[] AllowedKeys
    {
        get { return AzimuthStationFilter.allowedKeys; }
    }

    public bool Passed(RawDataBase rdBase)
    {
        // Station items pass whatever their key. Any other item passes only if its RawDataKey is
        // found in allowedKeys by a linear search.
        return (rdBase is RDStationBase) ? true : (Array.IndexOf<RawDataKey>(AzimuthStationFilter.allowedKeys, rdBase.RawDataKey) >= 0);
    }

    private static readonly RawDataKey[] allowedKeys;
}

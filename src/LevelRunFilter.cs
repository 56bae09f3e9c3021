/*
 * Passes only raw data items keyed as a level run. The one-key set is built once and shared by all
 * instances.
 */
using System;
using Brimeto.Vce.Data.RawData;

internal class LevelRunFilter : IRawDataFilter
{
    public LevelRunFilter()
    {
    }

    static LevelRunFilter()
    {
        var text = new RawDataKey[1];
        text[0] = RawDataKey.Miscellaneous.LevelRun;
        LevelRunFilter.allowedKeys = text;
    }

    public static RawDataKey[] AllowedKeys
    {
        get { return LevelRunFilter.allowedKeys; }
    }

    public bool Passed(RawDataBase rdBase)
    {
        // Unlike the observation filters, station items get no automatic pass, so a station with
        // any other key is rejected.
        return Array.IndexOf<RawDataKey>(LevelRunFilter.allowedKeys, rdBase.RawDataKey) >= 0;
    }

    private static readonly RawDataKey[] allowedKeys;
}

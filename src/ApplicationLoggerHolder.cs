/*
 * Holds one process-wide IApplicationLogger in a static field that any code can read or replace;
 * it stays null until set.
 */
using Brimeto.Vce.Graphics;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Geometry.PolySeg;



internal class ApplicationLoggerHolder
{
    private static IApplicationLogger _logger;

    public static IApplicationLogger Logger
    {
        get { return _logger; }
        set { _logger = value; }
    }

}

/*
 * Two small subclasses expose inherited raw heights under plain names: TargetHeightObservation
 * returns RawTargetHeight and InstrumentHeightStation returns RawInstrumentHeight. Each passes its
 * serial straight to the base constructor.
 */
using Brimeto.Vce.Alignment;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.GNSSData;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Gem;

internal class TargetHeightObservation : RDTSObservation
{
    public TargetHeightObservation(uint serial) : base (serial)
    {
    }

    public double TargetHeight
    {
        get { return base.RawTargetHeight; }
    }
}

internal class InstrumentHeightStation : RDTotalStation
{
    public InstrumentHeightStation(uint serial) : base (serial)
    {
    }

    public double InstrumentHeight
    {
        get { return base.RawInstrumentHeight; }
    }
}

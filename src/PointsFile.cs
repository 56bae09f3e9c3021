using System;
using System.Collections;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[ImportType(ImportType.Points)]
[SupportedVersion("13", FileVersion.SCVer7)]
internal class PointsFile : AttributeRecordBase, IItemHandler
{
    /// <summary>
    /// Null until the first read of Labels, which fills it and keeps it for all later reads.
    /// </summary>
    private static ArrayList _crPointTypes;
    /// <summary>
    /// In every field in these classes, the second number equals the previous field's second number
    /// plus its third (4+16=20, 20+16=36, 36+16=52). This suggests each field is placed at a start
    /// position with a width.
    /// </summary>
    private Field pointNameField = new Field(FieldKind.Text, 4, 60);

    /// <summary>
    /// Constructor for writing: it hands the writer to the base together with the record code "NK",
    /// version "13", the value 64 and "!fd", then stores the owner as the point name.
    /// </summary>
    public PointsFile(string owner, FileWriter writer) : base(writer, "NK", "13", 64, "!fd")
    {
        SetPointName(owner);
    }

    private void SetPointName(string value)
    {
        pointNameField.Value = value;
    }

    /// <summary>
    /// Constructor for reading: it uses the same base arguments without a writer, then ReadFields
    /// fills every declared field from recordData and reports through logger.
    /// </summary>
    public PointsFile(ByteBuffer recordData, FileReader logger) : base("NK", "13", 64, "!fd")
    {
        ReadFields(recordData, logger);
    }

    public void Handle(DcImporter app, int rownum)
    {
        // A record whose point name is null or empty is skipped silently; only named points reach
        // ImportNote.
        if (pointNameField.AsString != null && pointNameField.AsString != string.Empty)
            app.ImportNote(this);
    }

    public string PointName
    {
        get
        {
            return pointNameField.AsString;
        }
    }

    /// <summary>
    /// Builds the list of 19 labels once and then returns that same ArrayList instance on every
    /// call. Anything a caller adds to or removes from it is seen by every later caller.
    /// </summary>
    public static ArrayList Labels
    {
        get
        {
            if (_crPointTypes != null) return _crPointTypes;
            _crPointTypes = new ArrayList();
            _crPointTypes.Add("GENERIC");
            _crPointTypes.Add("MARKPOINT");
            _crPointTypes.Add("STA/OFFS");
            _crPointTypes.Add("ROAD LINE");
            _crPointTypes.Add("BREAKLINE");
            _crPointTypes.Add("STARTLINE");
            _crPointTypes.Add("ROAD ARC");
            _crPointTypes.Add("SHOT ARC");
            _crPointTypes.Add("ROAD CURVE");
            _crPointTypes.Add("DTM POINT");
            _crPointTypes.Add("COGO");
            _crPointTypes.Add("TIE POINT");
            _crPointTypes.Add("NP IN LINE");
            _crPointTypes.Add("ANG/DIST");
            _crPointTypes.Add("INTERSECT");
            _crPointTypes.Add("OPTICS");
            _crPointTypes.Add("ANGLE");
            _crPointTypes.Add("LAND LINE");
            _crPointTypes.Add("FBK");
            return _crPointTypes;
        }
    }
}

/// <summary>
/// Shared layout and lookups for the C4 observation records. Subclasses fill observationState,
/// station and the correction in their Accepts overrides, and the properties here read whichever of
/// these were found.
/// </summary>
internal abstract class ObservationRecordBase : FeatureCodeRecordBase
{
    /// <summary>
    /// Set only by TerrObservationRecord5.Accepts; stays null for ExtendedTerrObservation.
    /// </summary>
    protected TerrObservationRecord8 observationState;
    protected TerrObservationRecord station;
    protected Field idField = new Field(FieldKind.Text, 4, 16);
    protected Field sourceIdField = new Field(FieldKind.Text, 20, 16);
    protected Field descriptionField = new Field(FieldKind.Text, 36, 16);
    protected Field measureField = new Field(FieldKind.Angle, 52, 16);
    protected Field extraField = new Field(FieldKind.Angle, 100, 16);
    /// <summary>
    /// Read as 2-byte unsigned values. ExtendedTerrObservation uses this pair as the target numbers
    /// of matched readings.
    /// </summary>
    protected Field primaryCountField = new Field(FieldKind.Unsigned, 148, 2);
    protected Field secondaryCountField = new Field(FieldKind.Unsigned, 150, 2);

    public ObservationRecordBase(ByteBuffer recordData, FileReader logger)
    {
        // Assigned before ReadFields runs.
        recordType = 152;
        ReadFields(recordData, logger);
    }

    public override bool Accepts(ObservationFileReader reader, ObservationList logger, int rownum)
    {
        // If the base check rejects the row, the method returns false before the feature code is
        // read.
        bool valid = base.Accepts(reader, logger, rownum);
        if (!valid)
            return false;

        ReadFeatureCode(sourceIdField.AsString, logger, rownum);
        return true;
    }

    public string ObservationId
    {
        get
        {
            return idField.AsString;
        }
    }

    public string Description5
    {
        get
        {
            return descriptionField.AsString;
        }
    }

    public bool IsFlagged
    {
        get
        {
            // With no observation state, the record reports not flagged instead of failing.
            if (observationState == null)
                return false;
            return observationState.IsValid2;
        }
    }

    public TerrObservationRecord Station
    {
        get
        {
            // Falls back to the station found by the subclass only when there is no observation
            // state; otherwise the state's Geometry wins, even if station is set.
            if (observationState == null)
                return station;
            return observationState.Geometry;
        }
    }

    public double Measure
    {
        get
        {
            return measureField.AsDouble;
        }
    }

    public ObservationType RecordType3
    {
        get
        {
            // Constant: every record of this family reports MTA, whatever the data holds.
            return ObservationType.MTA;
        }
    }
}

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("C4", FileVersion.SCVer750, FileVersion.SCVer10)]
internal class TerrObservationRecord5 : ObservationRecordBase, IItemHandler, IObservationInfo
{
    protected TerrAbsoluteRecord correction;
    protected Field slopeField = new Field(FieldKind.Angle, 68, 16);
    protected Field zenithField = new Field(FieldKind.Length, 84, 16);
    protected Field horizontalField = new Field(FieldKind.Angle, 100, 16);
    protected Field verticalField = new Field(FieldKind.Angle, 116, 16);
    protected Field targetHeightField = new Field(FieldKind.Length, 132, 16);

    public TerrObservationRecord5(ByteBuffer recordData, FileReader logger) : base(recordData, logger)
    {
        description = "C4";
    }

    public override bool Accepts(ObservationFileReader reader, ObservationList logger, int rownum)
    {
        bool valid = base.Accepts(reader, logger, rownum);
        if (!valid)
            return false;

        // Each FindPrevious searches backward from rownum for the nearest earlier record of the
        // given type.
        station = (TerrObservationRecord)logger.FindPrevious(typeof(TerrObservationRecord), rownum);

        RecordBase absolute = logger.FindPrevious(typeof(TerrAbsoluteRecord), rownum);
        // The correction is assigned only when an absolute record exists, so DistPpm stays
        // unavailable when there is none.
        if (absolute != null)
            correction = (TerrAbsoluteRecord)absolute;

        observationState = (TerrObservationRecord8)logger.FindPrevious(typeof(TerrObservationRecord8), rownum);

        // Throws when no earlier TerrObservationRecord8 exists, or when this record has an id that
        // differs from the state's first label. An empty id passes this check: with id "" and
        // first label "P1", no exception is thrown, IsMarked stays false, and Handle later issues
        // a warning.
        if (observationState == null
            || (ObservationId.Length > 0 && observationState.FirstLabel != ObservationId))
            throw new ApplicationException("A C4 Record must be preceded by an E6 Record in the data collector file");

        // Marks the matched state so it is recorded as paired with this C4 record.
        if (observationState.FirstLabel == ObservationId)
            observationState.IsMarked = true;
        return true;
    }

    public virtual void Handle(DcImporter app, int rownum)
    {
        // An observation is added only when the labels match exactly. Otherwise a warning is
        // formatted from the resource text with Description5 and ObservationId, and nothing is
        // imported.
        if (observationState.FirstLabel == ObservationId)
            app.AddObservation(this);
        else
            app.Reader.AddReportMessage(Brimeto.Vce.Data.LogMessage.ReportMessageType.Warning,
                string.Format(AssemblyContext.GetResourceText("InvalidECTMTAPair"), Description5, ObservationId), 0u);
    }

    /// <summary>
    /// Explicit interface members that forward to the public properties, so IObservationInfo
    /// consumers see the same values.
    /// </summary>
    string IObservationInfo.Name { get { return ObservationId; } }
    bool IObservationInfo.IsValid { get { return IsFlagged; } }
    TerrObservationRecord IObservationInfo.Source { get { return Station; } }
    ObservationType IObservationInfo.Kind { get { return RecordType3; } }
    IList IObservationInfo.Items { get { return Entries; } }

    public double SlopeDistance
    {
        get
        {
            return slopeField.AsDouble;
        }
    }

    public double ZenithAngle
    {
        get
        {
            return zenithField.AsDouble;
        }
    }

    /// <summary>
    /// A value counts as present when its field is not NaN. Each kind must read the same field here
    /// as in GetValue; for example, EdmDistance reads zenithField in both.
    /// </summary>
    public bool IsEnabled(GeometryKind type)
    {
        switch (type)
        {
            case GeometryKind.HzCircleReading:
                return !Double.IsNaN(measureField.AsDouble);
            case GeometryKind.VtCircleReading:
                return !Double.IsNaN(slopeField.AsDouble);
            case GeometryKind.EdmDistance:
                return !Double.IsNaN(zenithField.AsDouble);
            case GeometryKind.HzStdDev:
                return !Double.IsNaN(verticalField.AsDouble);
            case GeometryKind.VtStdDev:
                return !Double.IsNaN(horizontalField.AsDouble);
            case GeometryKind.DistStdDev:
                return !Double.IsNaN(targetHeightField.AsDouble);
            case GeometryKind.DistPpm:
                // DistPpm also needs an earlier absolute record; without one it is reported as
                // absent.
                return correction != null && !Double.IsNaN(correction.FourthAbsolute);
            default:
                return false;
        }
    }

    public double GetValue(GeometryKind type)
    {
        switch (type)
        {
            case GeometryKind.HzCircleReading:
                return measureField.AsDouble;
            case GeometryKind.VtCircleReading:
                return slopeField.AsDouble;
            case GeometryKind.EdmDistance:
                return zenithField.AsDouble;
            case GeometryKind.HzStdDev:
                return verticalField.AsDouble;
            case GeometryKind.VtStdDev:
                return horizontalField.AsDouble;
            case GeometryKind.DistStdDev:
                return targetHeightField.AsDouble;
            case GeometryKind.DistPpm:
                // Returns NaN rather than throwing when no correction was found. Unknown kinds
                // throw below, while IsEnabled only returns false for them, so check IsEnabled
                // first.
                if (correction == null) return double.NaN;
                return correction.FourthAbsolute;
            default:
                throw new ApplicationException("Invalid extended position target elevation type provided");
        }
    }

    public virtual IList Entries
    {
        get
        {
            // A new one-element list holding the observation state is built on each call.
            ArrayList aList = new ArrayList();
            aList.Add(observationState);
            return aList;
        }
    }
}

/// <summary>
/// Replaces the C4 handling: Accepts does not call the base, so observationState stays null. As a
/// result, IsFlagged is false and Station returns the station found here.
/// </summary>
[ImportType(ImportType.TerrObservations)]
[SupportedVersion("C4", FileVersion.SCVer1070)]
internal class ExtendedTerrObservation : TerrObservationRecord5
{
    /// <summary>
    /// Filled by Accepts and handed out directly as Entries.
    /// </summary>
    private ArrayList matchedRecords = new ArrayList();

    public ExtendedTerrObservation(ByteBuffer recordData, FileReader logger) : base(recordData, logger)
    {
    }

    public override bool Accepts(ObservationFileReader reader, ObservationList logger, int rownum)
    {
        // The feature code is read without the base validation that TerrObservationRecord5
        // performs.
        ReadFeatureCode(sourceIdField.AsString, logger, rownum);

        station = (TerrObservationRecord)logger.FindPrevious(typeof(TerrObservationRecord), rownum);

        RecordBase absolute = logger.FindPrevious(typeof(TerrAbsoluteRecord), rownum);
        if (absolute != null)
            correction = (TerrAbsoluteRecord)absolute;

        int count = 0;
        int secondaryCount = 0;
        int i = rownum - 1;
        // Walks backward from the row before this one until both tallies equal the stored counts,
        // or returns early at the first instrument location. For example, with counts 2 and 1, the
        // walk stops once two face-1 horizontal readings and one distance have been matched.
        while (primaryCountField.AsIntOrMinusOne != count || secondaryCountField.AsIntOrMinusOne != secondaryCount)
        {
            if (logger[i] is IInstrumentLocation)
                return true;

            TerrObservationRecord4 recordFromType = logger[i] as TerrObservationRecord4;
            // A reading is claimed only if its status is not a supported kind, its label equals
            // this record's id, and no earlier C4 record has already selected it.
            if (recordFromType != null
                && !DcImporter.IsSupportedKind(recordFromType.Status)
                && recordFromType.RecordLabel == ObservationId
                && !recordFromType.IsSelected)
            {
                // Selecting the reading stops a later C4 record from claiming it again.
                recordFromType.IsSelected = true;
                this.matchedRecords.Add(recordFromType);
                if (recordFromType.IsEnabled(GeometryKind.HzCircleReading))
                {
                    // Horizontal readings count toward the first target only on face 1. Face-2
                    // readings are still kept in matchedRecords but do not advance the walk.
                    if (recordFromType.FaceType == ObservationType.Face1)
                        count++;
                }
                if (recordFromType.IsEnabled(GeometryKind.EdmDistance))
                    secondaryCount++;
            }

            i--;
        }
        return true;
    }

    public override void Handle(DcImporter app, int rownum)
    {
        // With no matched readings the record is dropped without any warning.
        if (matchedRecords.Count > 0)
            app.AddObservation(this);
    }

    public override IList Entries
    {
        get
        {
            return matchedRecords;
        }
    }
}

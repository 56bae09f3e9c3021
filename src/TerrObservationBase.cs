using System;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Data.DC;

/// <summary>
/// Represents a fixed-layout record whose fields sit at fixed character offsets. Handle passes the
/// whole record to the importer as a station. The four 16-character slots run back to back from
/// offset 4 to 67, and TerrAngleAveraged continues the layout at 68.
/// </summary>
[ImportType(ImportType.TerrObservations)]
[SupportedVersion("07", FileVersion.SCVer7, FileVersion.SCVer10)]
class TerrObservationBase : RecordBase, IItemHandler
{
    /// <summary>
    /// Each Field takes a kind, a start offset and a width. Changing an offset or width here moves
    /// every field that follows it in the layout.
    /// </summary>
    protected Field identifierField = new Field(Field.FieldKind.Text, 4, 16);
    protected Field descriptionField = new Field(Field.FieldKind.Text, 20, 16);
    protected Field elevationField = new Field(Field.FieldKind.Angle, 36, 16);
    protected Field heightField = new Field(Field.FieldKind.Angle, 52, 16);

    /// <summary>
    /// A derived constructor with no explicit base call runs this empty constructor. Fields are
    /// then read only once, using the derived record's own recordType.
    /// </summary>
    protected TerrObservationBase()
    {
    }

    public TerrObservationBase(ByteBuffer buffer, Brimeto.Vce.Data.DC.FileReader reader)
    {
        // The value 68 equals the offset just past the last field (52 + 16). The other records
        // follow the same pattern: 84, 116, 118, 132 and 148.
        this.recordType = 68;
        this.description = XorCharTransform.Transform("", 63182);
        // Field initializers have already run before this body, so every Field instance exists
        // when ReadFields fills them from the buffer.
        this.ReadFields(buffer, reader);
    }

    /// <summary>
    /// The integer argument is not used. The importer receives the record itself and reads its
    /// properties.
    /// </summary>
    public void Handle(DcImporter importer, int value)
    {
        importer.ImportStation(this);
    }

    #region Properties

    public string Identifier
    {
        get { return identifierField.AsString; }
    }

    public string Description2
    {
        get { return descriptionField.AsString; }
    }

    public double Elevation
    {
        get { return elevationField.AsDouble; }
    }

    /// <summary>
    /// This is virtual so TerrAngleAveraged can replace the single stored angle with a combined
    /// one. Here it reads the Angle-kind slot at offset 52.
    /// </summary>
    public virtual double MeanAngle
    {
        get { return heightField.AsDouble; }
    }

    #endregion
}

/// <summary>
/// Extends the base layout with a raw angle slot at offset 68. It also changes MeanAngle to blend
/// that angle with the stored one.
/// </summary>
[ImportType(ImportType.TerrObservations)]
[SupportedVersion("E1", FileVersion.SCVer1070, FileVersion.SCVer11)]
class TerrAngleAveraged : TerrObservationBase
{
    protected Field rawAngleField = new Field(Field.FieldKind.Angle, 68, 16);

    /// <summary>
    /// This implicitly calls the protected parameterless base constructor. Only this ReadFields
    /// runs, with recordType 84, which covers all five slots.
    /// </summary>
    public TerrAngleAveraged(ByteBuffer buffer, Brimeto.Vce.Data.DC.FileReader reader)
    {
        this.recordType = 84;
        this.description = XorCharTransform.Transform("", 60903);
        this.ReadFields(buffer, reader);
    }

    #region Properties

    /// <summary>
    /// Gives direct access to the base getter. Inside this class, MeanAngle resolves to the
    /// override below.
    /// </summary>
    public double BaseMeanAngle
    {
        get
        {
            return base.MeanAngle;
        }
    }

    public double RawAngle
    {
        get
        {
            return rawAngleField.AsDouble;
        }
    }

    /// <summary>
    /// NaN marks a missing angle. The raw angle is shifted by Math.PI, half a turn in radians,
    /// before use. Example: raw 4.2 gives about 1.058, which is then averaged with the base angle.
    /// If the base angle is NaN, d is returned, which is itself NaN when both angles are missing.
    /// If only the raw angle is missing, the base angle is returned unchanged.
    /// </summary>
    public override double MeanAngle
    {
        get
        {
            double d = RawAngle;

            if (!double.IsNaN(d))
            {
                d = d - Math.PI;
            }

            if (double.IsNaN(BaseMeanAngle))
            {
                return d;
            }

            if (double.IsNaN(d))
            {
                return BaseMeanAngle;
            }

            // Both values are known to be non-NaN here, so the library averaging always receives
            // exactly two angles.
            double[] values = new double[2];
            values[0] = BaseMeanAngle;
            values[1] = d;
            return Angle.AngleMeanValue(values);
        }
    }

    #endregion
}

/// <summary>
/// Exposes a point record's fields both as named properties and through INumericLimits. Its layout
/// starts with a 2-character unsigned slot at offset 4.
/// </summary>
[ImportType(ImportType.Points)]
[SupportedVersion("62", FileVersion.SCVer2, FileVersion.SCVer7)]
class PointCoordinateRecord : RecordBase, INumericLimits
{
    /// <summary>
    /// The slots are contiguous from 4 to 129, except flagsField at 115. That position lies inside
    /// accuracyField's range of 114 to 129.
    /// </summary>
    protected Field recordTypeField = new Field(Field.FieldKind.Unsigned, 4, 2);
    protected Field xField = new Field(Field.FieldKind.Real, 6, 16);
    protected Field yField = new Field(Field.FieldKind.Real, 22, 16);
    protected Field zField = new Field(Field.FieldKind.Real, 38, 16);
    protected Field pointIdField = new Field(Field.FieldKind.Unsigned, 54, 4);
    protected Field northingField = new Field(Field.FieldKind.Length, 58, 16);
    protected Field eastingField = new Field(Field.FieldKind.Length, 74, 16);
    protected Field statusField = new Field(Field.FieldKind.Unsigned, 90, 4);
    protected Field easting2Field = new Field(Field.FieldKind.Real, 94, 16);
    protected Field qualityField = new Field(Field.FieldKind.Unsigned, 110, 4);
    protected Field accuracyField = new Field(Field.FieldKind.Real, 114, 16);
    protected Field flagsField = new Field(Field.FieldKind.Character, 115, 1);

    private enum PointFlag : int
    {
        First = 1,
        Second = 2,
        Third = 3
    }

    public PointCoordinateRecord(ByteBuffer buffer, Brimeto.Vce.Data.DC.FileReader reader)
    {
        this.recordType = 116;
        this.description = XorCharTransform.Transform("", 60378);
        this.ReadFields(buffer, reader);
    }

    #region Properties

    /// <summary>
    /// Explicit implementation, so these names are reachable only through an INumericLimits
    /// reference. Weight reads the Easting property, which is backed by easting2Field. Margin reads
    /// Scale, which is backed by eastingField. Each pairing must be kept in step when properties
    /// are renamed.
    /// </summary>
    int INumericLimits.Index { get { return StatusCode; } }
    double INumericLimits.Weight { get { return Easting; } }
    int INumericLimits.Group { get { return QualityCode; } }
    double INumericLimits.Tolerance { get { return Accuracy; } }
    int INumericLimits.Bucket { get { return RecordType2; } }
    int INumericLimits.Level { get { return PointId; } }
    double INumericLimits.Ratio { get { return X; } }
    double INumericLimits.Bias { get { return Y; } }
    double INumericLimits.Threshold { get { return Z; } }
    double INumericLimits.Margin { get { return Scale; } }
    double INumericLimits.Limit { get { return Northing; } }

    public int StatusCode
    {
        get { return statusField.AsIntOrMinusOne; }
    }

    public double Easting
    {
        get { return easting2Field.AsDouble; }
    }

    public int QualityCode
    {
        get { return qualityField.AsIntOrMinusOne; }
    }

    public double Accuracy
    {
        get { return accuracyField.AsDouble; }
    }

    public int RecordType2
    {
        get { return recordTypeField.AsIntOrMinusOne; }
    }

    public int PointId
    {
        get { return pointIdField.AsIntOrMinusOne; }
    }

    public double X
    {
        get { return xField.AsDouble; }
    }

    public double Y
    {
        get { return yField.AsDouble; }
    }

    public double Z
    {
        get { return zField.AsDouble; }
    }

    public double Scale
    {
        get { return eastingField.AsDouble; }
    }

    public double Northing
    {
        get { return northingField.AsDouble; }
    }

    #endregion
}

/// <summary>
/// Same interface as PointCoordinateRecord, but with a different layout. A 1-character slot at
/// offset 6 shifts the numeric slots, and markerField at 147 ends the record at 148.
/// </summary>
[ImportType(ImportType.Points)]
[SupportedVersion("C6", FileVersion.SCVer750, FileVersion.SCVer11)]
class PointExtendedRecord : RecordBase, INumericLimits
{
    protected Field sourceIdField = new Field(Field.FieldKind.Unsigned, 4, 2);
    protected Field flagField = new Field(Field.FieldKind.Character, 6, 1);
    protected Field latitudeField = new Field(Field.FieldKind.Real, 7, 16);
    protected Field longitudeField = new Field(Field.FieldKind.Real, 23, 16);
    protected Field heightValueField = new Field(Field.FieldKind.Real, 39, 16);
    protected Field sigmaField = new Field(Field.FieldKind.Real, 55, 16);
    protected Field qualityValueField = new Field(Field.FieldKind.Unsigned, 71, 4);
    protected Field offsetField = new Field(Field.FieldKind.Length, 75, 16);
    protected Field deviationField = new Field(Field.FieldKind.Length, 91, 16);
    protected Field statusValueField = new Field(Field.FieldKind.Unsigned, 107, 4);
    protected Field toleranceField = new Field(Field.FieldKind.Real, 111, 16);
    protected Field modeField = new Field(Field.FieldKind.Unsigned, 127, 4);
    protected Field scaleValueField = new Field(Field.FieldKind.Real, 131, 16);
    protected Field markerField = new Field(Field.FieldKind.Character, 147, 1);

    private enum PointMarker : int
    {
        First = 1,
        Second = 2,
        Third = 3
    }

    public PointExtendedRecord(ByteBuffer buffer, Brimeto.Vce.Data.DC.FileReader reader)
    {
        this.recordType = 148;
        this.description = XorCharTransform.Transform("", 60378);
        this.ReadFields(buffer, reader);
    }

    #region Properties

    /// <summary>
    /// Interface members are mapped to this layout's properties. Offset is not part of the mapping
    /// and is reachable only by its own name.
    /// </summary>
    int INumericLimits.Index { get { return StatusValue; } }
    double INumericLimits.Weight { get { return Tolerance2; } }
    int INumericLimits.Group { get { return Mode; } }
    double INumericLimits.Tolerance { get { return ScaleValue; } }
    int INumericLimits.Bucket { get { return SourceId; } }
    int INumericLimits.Level { get { return Quality; } }
    double INumericLimits.Ratio { get { return Latitude; } }
    double INumericLimits.Bias { get { return Longitude; } }
    double INumericLimits.Threshold { get { return Height; } }
    double INumericLimits.Margin { get { return Sigma; } }
    double INumericLimits.Limit { get { return Deviation; } }

    public int StatusValue
    {
        get { return statusValueField.AsIntOrMinusOne; }
    }

    public double Tolerance2
    {
        get { return toleranceField.AsDouble; }
    }

    public int Mode
    {
        get { return modeField.AsIntOrMinusOne; }
    }

    public double ScaleValue
    {
        get { return scaleValueField.AsDouble; }
    }

    public int SourceId
    {
        get { return sourceIdField.AsIntOrMinusOne; }
    }

    public int Quality
    {
        get { return qualityValueField.AsIntOrMinusOne; }
    }

    public double Latitude
    {
        get { return latitudeField.AsDouble; }
    }

    public double Longitude
    {
        get { return longitudeField.AsDouble; }
    }

    public double Height
    {
        get { return heightValueField.AsDouble; }
    }

    public double Sigma
    {
        get { return sigmaField.AsDouble; }
    }

    public double Deviation
    {
        get { return deviationField.AsDouble; }
    }

    public double Offset
    {
        get { return offsetField.AsDouble; }
    }

    #endregion
}

/// <summary>
/// Holds a 3×3 covariance whose six distinct entries are stored as separate slots from offset 22.
/// The matrix is built only when Accepts is called.
/// </summary>
[ImportType(ImportType.RTKVectors)]
[SupportedVersion("59", FileVersion.SCVer2)]
class RtkCovarianceRecord : RecordBase
{
    /// <summary>
    /// This stays null until Accepts runs, so reading Covariance before then gives null.
    /// </summary>
    protected SymmetricMatrix covarianceMatrix;
    protected Field recordIdField = new Field(Field.FieldKind.Unsigned, 4, 2);
    protected Field distanceField = new Field(Field.FieldKind.Real, 6, 16);
    protected Field varianceXxField = new Field(Field.FieldKind.Real, 22, 16);
    protected Field covarianceXyField = new Field(Field.FieldKind.Real, 38, 16);
    protected Field covarianceXzField = new Field(Field.FieldKind.Real, 54, 16);
    protected Field varianceYyField = new Field(Field.FieldKind.Real, 70, 16);
    protected Field covarianceYzField = new Field(Field.FieldKind.Real, 86, 16);
    protected Field varianceZzField = new Field(Field.FieldKind.Real, 102, 16);

    public RtkCovarianceRecord(ByteBuffer buffer, Brimeto.Vce.Data.DC.FileReader reader)
    {
        this.recordType = 118;
        this.description = XorCharTransform.Transform("", 58711);
        this.ReadFields(buffer, reader);
    }

    #region Methods

    /// <summary>
    /// The arguments are ignored and the method always returns true. Each call builds a new matrix
    /// from the current field values, setting only entries whose row index is at most the column
    /// index. The slot order, xx, xy, xz, yy, yz, zz, matches row-by-row reading of the upper
    /// triangle.
    /// </summary>
    public override bool Accepts(ObservationFileReader fileReader, ObservationList observations, int value)
    {
        this.covarianceMatrix = new SymmetricMatrix(3);
        this.covarianceMatrix[0, 0] = varianceXxField.AsDouble;
        this.covarianceMatrix[0, 1] = covarianceXyField.AsDouble;
        this.covarianceMatrix[0, 2] = covarianceXzField.AsDouble;
        this.covarianceMatrix[1, 1] = varianceYyField.AsDouble;
        this.covarianceMatrix[1, 2] = covarianceYzField.AsDouble;
        this.covarianceMatrix[2, 2] = varianceZzField.AsDouble;
        return true;
    }

    #endregion

    #region Properties

    public SymmetricMatrix Covariance
    {
        get { return covarianceMatrix; }
    }

    public int RecordId
    {
        get { return recordIdField.AsIntOrMinusOne; }
    }

    public double Distance
    {
        get { return distanceField.AsDouble; }
    }

    #endregion
}

/// <summary>
/// Reads a baseline record of eight contiguous 16-character slots from offset 4 to 131. It only
/// exposes them as properties, with no extra logic.
/// </summary>
[ImportType(ImportType.RTKVectors)]
[SupportedVersion("60", FileVersion.SCVer7, FileVersion.SCVer11)]
class RtkBaselineRecord : RecordBase
{
    protected Field dxField = new Field(Field.FieldKind.Length, 4, 16);
    protected Field dyField = new Field(Field.FieldKind.Length, 20, 16);
    protected Field dzField = new Field(Field.FieldKind.Length, 36, 16);
    /// <summary>
    /// This slot's kind is Real, while the two sigma slots after it are Length. Each kind
    /// determines how AsDouble interprets its slot.
    /// </summary>
    protected Field sigmaXField = new Field(Field.FieldKind.Real, 52, 16);
    protected Field sigmaYField = new Field(Field.FieldKind.Length, 68, 16);
    protected Field sigmaZField = new Field(Field.FieldKind.Length, 84, 16);
    /// <summary>
    /// Weight is read as an Angle-kind value, not a Real one.
    /// </summary>
    protected Field weightField = new Field(Field.FieldKind.Angle, 100, 16);
    protected Field scaleField = new Field(Field.FieldKind.Real, 116, 16);

    public RtkBaselineRecord(ByteBuffer buffer, Brimeto.Vce.Data.DC.FileReader reader)
    {
        this.recordType = 132;
        this.description = XorCharTransform.Transform("", 58727);
        this.ReadFields(buffer, reader);
    }

    #region Properties

    public double Dx
    {
        get { return dxField.AsDouble; }
    }

    public double Dy
    {
        get { return dyField.AsDouble; }
    }

    public double Dz
    {
        get { return dzField.AsDouble; }
    }

    public double SigmaX
    {
        get { return sigmaXField.AsDouble; }
    }

    public double SigmaY
    {
        get { return sigmaYField.AsDouble; }
    }

    public double SigmaZ
    {
        get { return sigmaZField.AsDouble; }
    }

    public double Weight
    {
        get { return weightField.AsDouble; }
    }

    public double Scale
    {
        get { return scaleField.AsDouble; }
    }

    #endregion
}

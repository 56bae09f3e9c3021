/*
 * Converts the projection of a coordinate system definition to and from one fixed-layout record of
 * character fields, set up with a record length of 149. On export, the FileWriter constructors
 * call LoadFromSourceDefinition. It maps the writer's source projection to a stored method kind
 * through GetProjectionMethodKind and copies the projection parameters into the fields. On import,
 * the ByteBuffer constructor reads the fields first, and Process then rebuilds a projection with
 * BuildProjection, which picks the ProjectionId from the stored kind. ReadProjectionParameters
 * then adds direction settings and a shift grid taken from other records. Every value property
 * reads a field, so on import the results depend on ReadFields having run.
 */
using System;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Units;
using Csd = Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using ProjectionID = Brimeto.Vce.Coordinates.CoordinateSystemDefinition.ProjectionID;
using RawAzimuthType = Brimeto.Vce.Data.RawData.AzimuthType;

/// <summary>
/// Reads and writes the projection record of a data collector file.
/// </summary>
[ImportType(ImportType.Points)]
[SupportedVersion("64", FileVersion.SCVer4, FileVersion.SCVer11)]
internal class CoordinateSystemRecord : AttributeRecordBase,
    IItemProcessor
{
    #region Variables and Constants

    /// <summary>Default Ferro constant of a Krovak projection, in radians.</summary>
    private const double KrovakFerroConstant = 0.3083415011856649;

    /// <summary>
    /// <para>Type of projection</para>
    /// <para>Byte 4, 1 byte</para>
    /// </summary>
    protected Field ProjectionMethodParameter = new Field(Field.FieldKind.Character, 4, 1);

    /// <summary>
    /// <para>Central latitude of the coordinate system</para>
    /// <para>Bytes 5 - 20</para>
    /// </summary>
    protected Field CentralLatitudeParameter = new Field(Field.FieldKind.Latitude, 5, 16);

    /// <summary>
    /// <para>Central longitude of the coordinate system</para>
    /// <para>Bytes 21 - 36</para>
    /// </summary>
    protected Field CentralLongitudeParameter = new Field(Field.FieldKind.Longitude, 21, 16);

    /// <summary>
    /// <para>Central height above the ellipsoid</para>
    /// <para>Bytes 37 - 52</para>
    /// </summary>
    protected Field CentralHeightAboveEllipsoidParameter = new Field(Field.FieldKind.Length, 37, 16);

    /// <summary>
    /// <para>False northing of the coordinate system</para>
    /// <para>Bytes 53 - 68</para>
    /// </summary>
    protected Field FalseNorthingParameter = new Field(Field.FieldKind.Length, 53, 16);

    /// <summary>
    /// <para>False easting of the coordinate system</para>
    /// <para>Bytes 69 - 84</para>
    /// </summary>
    protected Field FalseEastingParameter = new Field(Field.FieldKind.Length, 69, 16);

    /// <summary>
    /// <para>Central height above the geoid</para>
    /// <para>Bytes 85 - 100</para>
    /// </summary>
    protected Field CentralHeightAboveGeoidParameter = new Field(Field.FieldKind.Length, 85, 16);

    /// <summary>
    /// <para>Projection scale factor of the coordinate system</para>
    /// <para>Bytes 101 - 116</para>
    /// </summary>
    protected Field ScaleFactorParameter = new Field(Field.FieldKind.Real, 101, 16);

    /// <summary>
    /// <para>Rotation about the origin, first parallel, azimuth or Ferro constant, depending on the projection.</para>
    /// <para>Bytes 117 - 132</para>
    /// </summary>
    protected Field RotationAboutOriginParameter = new Field(Field.FieldKind.Angle, 117, 16);

    /// <summary>
    /// <para>Second parallel</para>
    /// <para>Bytes 133 - 148</para>
    /// </summary>
    protected Field Parallel2Parameter = new Field(Field.FieldKind.Angle, 133, 16);

    #endregion

    /// <summary>
    /// Loads nothing and sets no record settings, so every field keeps the value from its
    /// initializer.
    /// </summary>
    protected CoordinateSystemRecord()
    {
    }

    /// <summary>Creates the record from the writer's source coordinate system.</summary>
    public CoordinateSystemRecord(FileWriter fileWriter) :
        base(fileWriter, XorCharTransform.Transform("", 57805), XorCharTransform.Transform("", 63027), 149, XorCharTransform.Transform("I.SCS900.Da.VclDa.w.ce_1", 57917))
    {
        // The fields are filled during construction, so the writer's SourceCSD and Project must
        // already be set when the record is created.
        LoadFromSourceDefinition();
    }

    /// <summary>Creates the record from the writer's source coordinate system with the given record settings.</summary>
    protected CoordinateSystemRecord(FileWriter fileWriter, string typeCode, string name, int recordLength, string description) :
        base(fileWriter, typeCode, name, recordLength, description)
    {
        // Same loading as the public writer constructor, but the record settings come from the
        // caller.
        LoadFromSourceDefinition();
    }

    /// <summary>Takes the projection parameters of the writer's source coordinate system and stores them in the fields of the record.</summary>
    private void LoadFromSourceDefinition()
    {
        // The casts with "as" yield null for other projection types, so each subtype block below
        // runs only for a matching projection.
        Csd.CSDefinition definition = writer.SourceCSD;
        bool isScaleOnly = Csd.CSDContainer.ProvideCSDContainer(writer.Project).IsScaleOnlyProjection;
        Csd.PrjPlaneZone planeZone = definition.Projection as Csd.PrjPlaneZone;
        Csd.PrjTwoParallel twoParallel = definition.Projection as Csd.PrjTwoParallel;

        // A scale-only projection stores just the method kind and, further down, the scale factor;
        // the other fields keep their initial values.
        if (isScaleOnly)
            ProjectionMethodParameter.Value = ProjectionMethodKind.Kind14;
        else
        {
            // Both heights are zeroed first, so a projection that is not a plane zone writes
            // zeros; the plane-zone block below overwrites them.
            CentralHeightAboveEllipsoidParameter.Value = 0d;
            CentralHeightAboveGeoidParameter.Value = 0d;
            // This can throw CalculationException when the projection cannot be stored for the
            // writer's target version.
            ProjectionMethodParameter.Value = GetProjectionMethodKind(definition.Projection.ProjectionMethod);
            CentralLatitudeParameter.Value = definition.Projection.CentralLatitude;
            CentralLongitudeParameter.Value = definition.Projection.CentralLongitude;
            if (planeZone != null)
            {
                CentralHeightAboveEllipsoidParameter.Value = planeZone.CentralHeightAboveEllipsoid;
                CentralHeightAboveGeoidParameter.Value = planeZone.CentralHeightAboveGeoid;
                // The rotation field is shared: it holds the rotation for a plane zone and the
                // first parallel for a two-parallel projection.
                RotationAboutOriginParameter.Value = planeZone.RotationAboutOrigin;
            }
            FalseNorthingParameter.Value = definition.Projection.FalseNorthing;
            FalseEastingParameter.Value = definition.Projection.FalseEasting;
            if (twoParallel != null)
            {
                // Because this comes after the plane-zone block, the first parallel wins if both
                // casts succeeded.
                RotationAboutOriginParameter.Value = twoParallel.Parallel1;
                Parallel2Parameter.Value = twoParallel.Parallel2;
            }
        }

        // The scale factor is written in every case, scale-only included.
        ScaleFactorParameter.Value = definition.Projection.ScaleFactor;
    }

    /// <summary>
    /// Creates the record from the bytes read from a file.
    /// </summary>
    /// <param name="buffer">Bytes of the record.</param>
    /// <param name="reader">Reader that this record will work with.</param>
    public CoordinateSystemRecord(ByteBuffer buffer, FileReader reader) : base(XorCharTransform.Transform("", 57805), XorCharTransform.Transform("", 63027), 149, XorCharTransform.Transform("I.SCS900.Da.VclDa.w.ce_1", 57917))
    {
        // All later reads through the properties use the values parsed here.
        ReadFields(buffer, reader);
    }

    /// <summary>Sets the projection of the imported coordinate system from the record.</summary>
    /// <param name="importer">Importer receiving the coordinate system.</param>
    /// <param name="index">Index of the record in the file.</param>
    public virtual void Process(CoordinateSystemImporter importer, int index)
    {
        // Kind1 uses the importer's default projection as it is, so no parameters, settings or
        // shift grid are read from the file.
        switch (ProjectionMethod)
        {
            case ProjectionMethodKind.Kind1:
                importer.CoordinateDefinition.Projection = importer.CoordinateDefinition.DefaultProjection;
                break;

            default:
                {
                    // The shown BuildProjection does not use the version argument.
                    Csd.Projection projection = BuildProjection(importer, importer.Reader.FileContainer.TargetFileVersion);

                    // Settings and shift grid are applied before the projection is put into the
                    // definition.
                    ReadProjectionParameters(importer, index, projection);
                    importer.CoordinateDefinition.Projection = projection;
                    break;
                }
        }
    }

    /// <summary>
    /// Pulls direction settings and a shift grid for the projection from records found with
    /// FindPrevious relative to index.
    /// </summary>
    internal static void ReadProjectionParameters(CoordinateSystemImporter importer, int index, Csd.Projection projection)
    {
        // The cast expects FindPrevious to return a ProjectionSettingsRecord or null.
        ProjectionSettingsRecord settings = (ProjectionSettingsRecord)importer.ProjectDatabase.FindPrevious(typeof(ProjectionSettingsRecord), index);

        // With no settings record, the projection keeps its own azimuth and axis-direction values.
        if (projection != null && settings != null)
        {
            projection.SouthAzimuthSystem = settings.UsesSouthAzimuth;
            projection.IncreaseNorth = settings.NorthIncreases;
            projection.IncreaseEast = settings.EastIncreases;
        }

        // The shift grid is looked up whether or not a settings record was found.
        ShiftGridRecord shiftGrid = (ShiftGridRecord)importer.ProjectDatabase.FindPrevious(typeof(ShiftGridRecord), index);

        // A shift grid is applied only when a record exists and reports that it has one.
        if (shiftGrid != null && shiftGrid.HasShiftGrid)
            projection.ShiftGrid = shiftGrid.ShiftGridDefinition;
    }

    /// <summary>Builds a <c>CoordinateSystemDefinition.Projection</c> object from the fields of the record.</summary>
    /// <param name="importer">Importer receiving the coordinate system.</param>
    /// <param name="version">Version of the file being read.</param>
    /// <returns>Projection containing the projection definition of the record.</returns>
    protected virtual Csd.Projection BuildProjection(CoordinateSystemImporter importer, FileVersion version)
    {
        // ProjectionId throws CalculationException for kinds it does not map, such as Kind15, so
        // such records fail here before any importer state changes.
        Csd.Projection projection = Csd.CSDefinition.CreateProjection(ProjectionId);
        projection.Key = "";
        // Import is turned off by default; only the Kind14 branch turns it back on.
        importer.IsImportEnabled = false;

        double latitude;
        double longitude;
        double heightAboveGeoid;
        double falseNorthing;
        double falseEasting;
        double heightAboveEllipsoid;
        double orientation;
        double scaleFactor;

        switch (ProjectionMethod)
        {
            // Kind14 takes only the scale factor from the record and zeroes every other parameter.
            case ProjectionMethodKind.Kind14:
                latitude = 0d;
                longitude = 0d;
                heightAboveGeoid = 0d;
                falseNorthing = 0d;
                falseEasting = 0d;
                heightAboveEllipsoid = 0d;
                orientation = 0d;
                scaleFactor = ScaleFactor;
                importer.IsImportEnabled = true;
                break;

            // Kind1 gives neutral values: zero origin, zero heights and orientation, and a scale
            // of 1.
            case ProjectionMethodKind.Kind1:
                latitude = 0d;
                longitude = 0d;
                heightAboveEllipsoid = 0d;
                falseNorthing = 0d;
                falseEasting = 0d;
                heightAboveGeoid = 0d;
                orientation = 0d;
                scaleFactor = 1d;
                break;

            // Kind24 takes every parameter from the record except the false northing and easting,
            // which are set to NaN.
            case ProjectionMethodKind.Kind24:
                latitude = CentralLatitude;
                longitude = CentralLongitude;
                heightAboveEllipsoid = CentralHeightAboveEllipsoid;
                falseNorthing = double.NaN;
                falseEasting = double.NaN;
                heightAboveGeoid = CentralHeightAboveGeoid;
                orientation = RotationAboutOrigin;
                scaleFactor = ScaleFactor;
                break;

            // Any other kind marks the coordinate system and zone with the data-collector names
            // and uses every stored parameter as read.
            default:
                importer.CoordinateDefinition.CoordinateSystem = Csd.CSDefinition.ProjectionfromDataCollector;
                importer.CoordinateDefinition.Zone = Csd.CSDefinition.ZonefromDataCollector;
                latitude = CentralLatitude;
                longitude = CentralLongitude;
                heightAboveEllipsoid = CentralHeightAboveEllipsoid;
                falseNorthing = FalseNorthing;
                falseEasting = FalseEasting;
                heightAboveGeoid = CentralHeightAboveGeoid;
                orientation = RotationAboutOrigin;
                scaleFactor = ScaleFactor;
                break;
        }

        // A NaN central latitude for ProjectionID 6 becomes 0.
        if (ProjectionId == (ProjectionID)6 && double.IsNaN(latitude))
            latitude = 0d;

        // A NaN orientation for ProjectionID 3 falls back to 17.666666666666668 degrees, converted
        // to radians.
        if (ProjectionId == (ProjectionID)3 && double.IsNaN(orientation))
            orientation = Angular.DegreesToRadians(17.666666666666668);

        // These five values are set on every projection type; the values below depend on the
        // subtype.
        projection.CentralLatitude = latitude;
        projection.CentralLongitude = longitude;
        projection.FalseNorthing = falseNorthing;
        projection.FalseEasting = falseEasting;
        projection.ScaleFactor = scaleFactor;

        // The orientation value goes to a different property for each subtype, and the heights are
        // used only by a plane zone.
        if (projection is Csd.PrjPlaneZone)
        {
            ((Csd.PrjPlaneZone)projection).CentralHeightAboveEllipsoid = heightAboveEllipsoid;
            ((Csd.PrjPlaneZone)projection).CentralHeightAboveGeoid = heightAboveGeoid;
            ((Csd.PrjPlaneZone)projection).RotationAboutOrigin = orientation;
        }
        else if (projection is Csd.PrjTwoParallel)
            ((Csd.PrjTwoParallel)projection).SetParallels(orientation, Parallel2);
        else if (projection is Csd.PrjKrovakZone)
            ((Csd.PrjKrovakZone)projection).FerroConstant = orientation;
        else if (projection is Csd.PrjObliqueMercator)
        {
            // The oblique Mercator reads RotationAboutOrigin directly instead of the local
            // orientation, so the NaN fallbacks above do not apply to it.
            Csd.PrjObliqueMercator obliqueMercator = (projection as Csd.PrjObliqueMercator);
            // HasAzimuth decides whether the shared rotation field is read as an azimuth or as a
            // convergence.
            if (obliqueMercator.HasAzimuth)
                obliqueMercator.Azimuth = RotationAboutOrigin;
            else
                obliqueMercator.Convergence = RotationAboutOrigin;
        }

        // Other projection types get only the five common values set above.
        return projection;
    }

    /// <summary>
    /// Type of projection stored in the record.
    /// </summary>
    protected ProjectionMethodKind ProjectionMethod
    {
        // The first digit of the one-byte field is cast to the enum; a digit that has no case
        // falls to the default branches or makes ProjectionId throw.
        get { return (ProjectionMethodKind)ProjectionMethodParameter.FirstDigit; }
    }

    /// <summary>Central latitude of the coordinate system.</summary>
    protected double CentralLatitude
    {
        // Each value property returns the field's AsDouble, with no further conversion in this
        // class.
        get { return CentralLatitudeParameter.AsDouble; }
    }

    /// <summary>Central longitude of the coordinate system.</summary>
    protected double CentralLongitude
    {
        get { return CentralLongitudeParameter.AsDouble; }
    }

    /// <summary>Central height above the ellipsoid.</summary>
    protected double CentralHeightAboveEllipsoid
    {
        get { return CentralHeightAboveEllipsoidParameter.AsDouble; }
    }

    /// <summary>False northing of the coordinate system.</summary>
    protected double FalseNorthing
    {
        get { return FalseNorthingParameter.AsDouble; }
    }

    /// <summary>False easting of the coordinate system.</summary>
    protected double FalseEasting
    {
        get { return FalseEastingParameter.AsDouble; }
    }

    /// <summary>Central height above the geoid.</summary>
    protected double CentralHeightAboveGeoid
    {
        get { return CentralHeightAboveGeoidParameter.AsDouble; }
    }

    /// <summary>Projection scale factor of the coordinate system.</summary>
    protected double ScaleFactor
    {
        // Used both by the scale-only branch and the general branches of BuildProjection.
        get { return ScaleFactorParameter.AsDouble; }
    }

    /// <summary>
    /// Orientation dependent on projection type
    /// Plane zone:  Rotation about origin
    /// Lambert 2 parallel:  Parallel1
    /// Oblique Mercator:  Azimuth or convergence
    /// Krovak:  FerroConstant
    /// </summary>
    protected double RotationAboutOrigin
    {
        get
        {
            // For Kind19 a NaN rotation is replaced by the default Ferro constant and written back
            // into the field, so later reads return that constant.
            if (ProjectionMethod == ProjectionMethodKind.Kind19 && double.IsNaN(RotationAboutOriginParameter.AsDouble))
                RotationAboutOriginParameter.Value = KrovakFerroConstant;
            return RotationAboutOriginParameter.AsDouble;
        }
    }

    /// <summary>
    /// Lambert 2 parallel:  Parallel2
    /// </summary>
    protected double Parallel2
    {
        // Passed to SetParallels together with the rotation field, which holds the first parallel.
        get { return Parallel2Parameter.AsDouble; }
    }

    /// <summary>Azimuth type derived from the central latitude.</summary>
    protected virtual RawAzimuthType AzimuthType
    {
        get
        {
            // A latitude below π/4 radians gives type 0, otherwise type 1; a NaN latitude fails
            // the comparison and gives 1. For example, 0.5 rad is below about 0.785, so the result
            // is type 0.
            return CentralLatitude < Math.PI / 4f ? (RawAzimuthType)0 : (RawAzimuthType)1;
        }
    }

    /// <summary>
    /// Gets the projection ID for the projection type stored in the record.
    /// </summary>
    protected virtual ProjectionID ProjectionId
    {
        get
        {
            // Some IDs are shared: Kind3 and Kind14 both give 21, and Kind17 gives 14 or 15 like
            // Kind12 and Kind13. GetProjectionMethodKind maps those IDs back to Kind3, Kind12 and
            // Kind13 only.
            switch (ProjectionMethod)
            {
                case ProjectionMethodKind.Kind2: return (ProjectionID)13;
                case ProjectionMethodKind.Kind3: return (ProjectionID)21;
                case ProjectionMethodKind.Kind4: return (ProjectionID)6;
                case ProjectionMethodKind.Kind5: return (ProjectionID)4;
                case ProjectionMethodKind.Kind6: return (ProjectionID)5;
                case ProjectionMethodKind.Kind7: return (ProjectionID)7;

                case ProjectionMethodKind.Kind8:
                    // Kind8 picks its ID from the central latitude through AzimuthType: a latitude
                    // of 0.3 rad gives type 0 and so ID 19, and a latitude of 1.0 rad gives ID 18.
                    if (AzimuthType == (RawAzimuthType)0)
                        return (ProjectionID)19;
                    else
                        return (ProjectionID)18;

                case ProjectionMethodKind.Kind9: return (ProjectionID)2;
                case ProjectionMethodKind.Kind10: return (ProjectionID)12;
                case ProjectionMethodKind.Kind11: return (ProjectionID)16;
                case ProjectionMethodKind.Kind12: return (ProjectionID)14;
                case ProjectionMethodKind.Kind13: return (ProjectionID)15;
                case ProjectionMethodKind.Kind14: return (ProjectionID)21;
                case ProjectionMethodKind.Kind16: return (ProjectionID)8;

                case ProjectionMethodKind.Kind17:
                    // A positive central latitude gives 14; zero or a negative latitude gives 15.
                    if (CentralLatitude > 0d)
                        return (ProjectionID)14;
                    else
                        return (ProjectionID)15;

                case ProjectionMethodKind.Kind18: return (ProjectionID)1;
                case ProjectionMethodKind.Kind19: return (ProjectionID)3;
                case ProjectionMethodKind.Kind20: return (ProjectionID)22;
                case ProjectionMethodKind.Kind21: return (ProjectionID)23;
                case ProjectionMethodKind.Kind22: return (ProjectionID)24;
                case ProjectionMethodKind.Kind23: return (ProjectionID)25;
                case ProjectionMethodKind.Kind24: return (ProjectionID)26;

                // Kind1, Kind15 and any digit outside the enum end here with a
                // CalculationException.
                default: throw new CalculationException(XorCharTransform.Transform("I.SCS900.Da.VclDa.w.ce_2", 62420));
            }
        }
    }

    /// <summary>Gets the projection type stored in the record for a projection ID.</summary>
    protected virtual ProjectionMethodKind GetProjectionMethodKind(ProjectionID projectionId)
    {
        // The message is fetched before the switch, even for IDs that map without error.
        string message = AssemblyContext.GetResourceText(XorCharTransform.Transform("I.SCS900.Da.VclDa.w.ce_3", 60514));

        switch (projectionId)
        {
            // ID 0 cannot be stored and always throws.
            case (ProjectionID)0:
                throw new CalculationException(message);
            case (ProjectionID)13: return ProjectionMethodKind.Kind2;
            case (ProjectionID)21: return ProjectionMethodKind.Kind3;

            case (ProjectionID)6:
                {
                    // Below target version 11, ID 6 is accepted only when the source central
                    // latitude compares equal to zero at the given precision.
                    if ((int)writer.TargetDCVersion < 11 && !DoubleComparer.Equals(writer.SourceCSD.Projection.CentralLatitude, 0d, (DoubleComparer.Precision)0))
                        throw new CalculationException(message);
                    return ProjectionMethodKind.Kind4;
                }
            case (ProjectionID)4: return ProjectionMethodKind.Kind5;
            case (ProjectionID)5: return ProjectionMethodKind.Kind6;
            case (ProjectionID)7: return ProjectionMethodKind.Kind7;
            case (ProjectionID)2: return ProjectionMethodKind.Kind9;
            case (ProjectionID)12: return ProjectionMethodKind.Kind10;
            case (ProjectionID)16: return ProjectionMethodKind.Kind11;
            case (ProjectionID)14: return ProjectionMethodKind.Kind12;
            case (ProjectionID)15: return ProjectionMethodKind.Kind13;
            case (ProjectionID)8: return ProjectionMethodKind.Kind16;
            case (ProjectionID)1: return ProjectionMethodKind.Kind18;

            case (ProjectionID)3:
                {
                    // ID 3 requires the source projection to be a PrjKrovakZone; otherwise it
                    // throws.
                    Csd.PrjKrovakZone krovak = writer.SourceCSD.Projection as Csd.PrjKrovakZone;
                    if (krovak == null)
                        throw new CalculationException(message);

                    // From version 11 on, any Ferro constant is accepted.
                    if ((int)writer.TargetDCVersion >= 11)
                        return ProjectionMethodKind.Kind19;
                    // Versions 9 and 10 accept only the default Ferro constant, and lower versions
                    // always throw. For example, version 10 with 0.3083415011856649 gives Kind19,
                    // and version 8 throws.
                    if ((int)writer.TargetDCVersion >= 9 && DoubleComparer.Equals(krovak.FerroConstant, KrovakFerroConstant, (DoubleComparer.Precision)0))
                        return ProjectionMethodKind.Kind19;
                    throw new CalculationException(message);
                }
            case (ProjectionID)22: return ProjectionMethodKind.Kind20;
            case (ProjectionID)23: return ProjectionMethodKind.Kind21;
            case (ProjectionID)24: return ProjectionMethodKind.Kind22;
            case (ProjectionID)25: return ProjectionMethodKind.Kind23;
            case (ProjectionID)26: return ProjectionMethodKind.Kind24;
            // Any unlisted ID is stored as Kind1, which Process reads back as the importer's
            // default projection.
            default: return ProjectionMethodKind.Kind1;
        }
    }

    /// <summary>
    /// Each value is the digit stored in byte 4 of the record; the named members are aliases that
    /// share the value of a KindN member.
    /// </summary>
    protected enum ProjectionMethodKind : int
    {
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4,
        Kind5 = 5,
        Kind6 = 6,
        Kind7 = 7,
        Kind8 = 8,
        Kind9 = 9,
        Kind10 = 10,
        Kind11 = 11,
        Kind12 = 12,
        Kind13 = 13,
        Kind14 = 14,
        Kind15 = 15,
        Kind16 = 16,
        Kind17 = 17,
        Kind18 = 18,
        Kind19 = 19,
        Kind20 = 20,
        Kind21 = 21,
        Kind22 = 22,
        Kind23 = 23,
        Kind24 = 24,
        None = Kind1,
        ObliqueMercator = Kind8,
        UnitedKingdomNationalGrid = Kind20,
        DenmarkZone = Kind21,
        ProjectionGrid = Kind24,
    }
}

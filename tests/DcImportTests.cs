/*
 * Exercises DC field-file import in two ways: through the example program, whose printed text the
 * tests match, and by calling the import classes directly, whose records and values are checked.
 * Run collects all the program's output in a StringWriter, so each command is judged only by what
 * it prints. Data finds test files in a data folder beside the test binaries. Other test classes
 * reuse Data and Run, which is why both are internal.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.FeatureCoding;
using Brimeto.Vce.Data.Import;
using Brimeto.Vce.Data.RawData;
using Xunit;

public class DcImportTests
{
    /// <summary>
    /// The path is built from AppContext.BaseDirectory rather than the current directory, so it
    /// does not depend on where the runner starts. Path.Combine does not check that the file
    /// exists, and the missing.dc case relies on that.
    /// </summary>
    internal static string Data(string name)
    {
        return Path.Combine(AppContext.BaseDirectory, "data", name);
    }

    /// <summary>
    /// Each call gets a fresh writer, so the returned text holds only this run's output.
    /// </summary>
    internal static string Run(params string[] args)
    {
        StringWriter output = new StringWriter();
        Example.Program.Run(args, output);
        return output.ToString();
    }

    /// <summary>
    /// Imports into a new, empty Project using that project's own import information. The recompute
    /// flag is ignored, and the explicit cast fails if the importer returns anything other than a
    /// RawDataBlock.
    /// </summary>
    private static RawDataBlock Import(string name)
    {
        Project project = new Project();
        bool needRecompute;
        return (RawDataBlock)new ImportCmd().Import(Data(name), project, ImportInformation.GetImportInformation(project), null, out needRecompute);
    }

    [Fact]
    public void CanImportTakesADcFileAndNoOtherFile()
    {
        // Three outcomes: the DC importer takes the file, no importer takes it, or an exception
        // message is printed when the file cannot be found.
        Assert.Contains("taken by Brimeto.Vce.Data.DC.ImportCmd", Run("canimport", Data("job.dc")));
        Assert.Contains("no importer takes this file", Run("canimport", Data("notes.txt")));
        Assert.Contains("error: Exception: Could not find file", Run("canimport", Data("missing.dc")));
    }

    [Fact]
    public void ImportPrintsPointsStationsObservationsAndTraverses()
    {
        // The project file goes to the temp folder. The last assert reads it back and shows the
        // stored point as x = easting and y = northing, the reverse of the printed N/E order.
        string project = Path.Combine(Path.GetTempPath(), "import-test.vcl");
        string output = Run("import", Data("job.dc"), project);
        Assert.Contains("job: DEMO", output);
        Assert.Contains("point CP1 [Active]: Imported Grid N 2000 E 1000 Z 100 code MONUMENT MONUMENT(DEPTH=0.45 TYPE=BRASS CAP)", output);
        Assert.Contains("station CP1: instrument height 1.5, scale 1, pressure 101320 Pa, temperature 18.5 C, ppm 2.1, refraction 0.142", output);
        // Angles print in radians: 4.712389 is 3π/2, that is 270 degrees.
        Assert.Contains("observation P1 Reversed: HA 4.712389 VA 4.712389 SD 50", output);
        Assert.Contains("backsight azimuth to CP2: 0", output);
        Assert.Contains("mean turned angle P1", output);
        Assert.Contains("traverse TRAV1: stations CP1 P1", output);
        Assert.Contains("note: Instrument checked before setup", output);
        Assert.Contains("batch import: 1 block(s), geoid unknown False", output);
        Assert.Contains("point serial=19 id=CP1 x=1000 y=2000 z=100", File.ReadAllText(project));
    }

    [Fact]
    public void CsdPrintsProjectionDatumEllipsoidCalibrationAndPairs()
    {
        string output = Run("csd", Data("job.dc"));
        Assert.Contains("system: DEMO GRID, zone: ZONE 1", output);
        Assert.Contains("FalseNorthing=200000, FalseEasting=600000, ScaleFactor=0.9996", output);
        Assert.Contains("datum SevenParameterDatum: TranslationX=674.374", output);
        Assert.Contains("SemiMajorAxis=6377397.155", output);
        Assert.Contains("GroundCoordinatesScaleFactor=1.0001", output);
        Assert.Contains("calibration pair: GPS GPS2, grid CP2, use CUP_CORRECTION", output);
    }

    [Fact]
    public void CsdReadsTheProjectionKindsAndVariantsTheWriterEmits()
    {
        string output = Run("csd", Data("projections.dc"));
        Assert.DoesNotContain("error", output);
        Assert.Contains("ProjectionMethod=NEAzimuthObliqueMercator", output);
    }

    [Fact]
    public void LengthsAndAnglesAreConvertedByTheHeaderUnits()
    {
        // 399 gon becomes 399 × π/200 ≈ 6.2674773 rad. radians.dc yields the same value, so both
        // unit paths end in radians.
        RawDataBlock block = Import("units.dc");
        RDCoordinate point = block.OfType<RDCoordinate>().Single();
        Assert.Equal(60.96, point.Coordinate.GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.Horizontal)[0], 6);
        RDTSObservation face = block.OfType<RDTSObservation>().First();
        Assert.Equal(399 * Math.PI / 200, face.HzCircleReading, 9);
        Assert.Equal(3.048, face.EDMDistance, 9);
        face = Import("radians.dc").OfType<RDTSObservation>().First();
        Assert.Equal(6.2674773, face.HzCircleReading, 7);
    }

    [Fact]
    public void AFeatureRecordThatEndsTheFileIsImported()
    {
        // The lengths match the units.dc conversions, so the trailing feature record goes through
        // the same unit handling.
        Assert.Contains("point A [Active]: Imported Grid N 60.96 E 30.48 Z 3.048 code PT POLE()", Run("import", Data("feature.dc")));
    }

    [Fact]
    public void AProjectRecordNamesItsFileInsideTheImagesFolder()
    {
        // The related file is expected in a folder named after the data folder with "_images"
        // appended.
        string folder = Path.GetDirectoryName(Data("related.dc"));
        Assert.Contains("related file: " + folder + "_images" + Path.DirectorySeparatorChar + "SITE ", Run("import", Data("related.dc")));
    }

    [Fact]
    public void ATraverseHeaderFollowedByAnotherHeaderKeepsItsStations()
    {
        // The trailing semicolons check that each list ends where it should. B is shared, so TRAV1
        // must close before TRAV2's header begins.
        string output = Run("import", Data("traverses.dc"));
        Assert.Contains("traverse TRAV1: stations A B;", output);
        Assert.Contains("traverse TRAV2: stations B C;", output);
    }

    [Fact]
    public void AnAttributeIsAnIntegerOnlyWithoutADecimalPoint()
    {
        // The first attribute is written without a decimal point and the second with one, so they
        // become IntegerAttribute and DoubleAttribute.
        Feature feature = Import("units.dc").OfType<RDCoordinate>().Single().FeatureCodes.Single().Features.Single();
        Assert.IsType<IntegerAttribute>(feature.Attributes[0]);
        Assert.IsType<DoubleAttribute>(feature.Attributes[1]);
    }

    [Fact]
    public void FacesArePairedAndAveragedAcrossTheZeroDirection()
    {
        // Reads through FileReader rather than ImportCmd to reach EntityStore, where the paired
        // face record lives. The points output is not used.
        FileReader reader = new FileReader(Data("units.dc"), new Project(), null);
        MediaFilePoints points;
        reader.Read(out points);
        TerrObservationRecord8 pair = reader.EntityStore.OfType<TerrObservationRecord8>().Single();
        Assert.Equal(ObservationType.Face1, pair.FirstFace.FaceType);
        Assert.Equal(ObservationType.Face2, pair.SecondFace.FaceType);
        // The averaged pair keeps the 399 gon horizontal reading seen on import, and its vertical
        // reading is π/2, a level sight.
        Assert.Equal(399 * Math.PI / 200, pair.GetValue(GeometryKind.HzCircleReading), 9);
        Assert.Equal(Math.PI / 2, pair.GetValue(GeometryKind.VtCircleReading), 9);
    }

    [Fact]
    public void ARecordErrorBecomesAnImportException()
    {
        // Any error in a record is expected to surface as an ImportException, not as the raw
        // exception.
        Assert.Throws<ImportException>(() => Import("broken.dc"));
    }

    [Fact]
    public void TheVersionCheckTakesTheHeaderAndRefusesOtherText()
    {
        FileVersion version;
        // CanImport accepts job.dc, reports its version from the header, and rejects plain text.
        Assert.True(FileReader.CanImport(Data("job.dc"), out version));
        Assert.Equal(FileVersion.SCVer11, version);
        Assert.False(FileReader.CanImport(Data("notes.txt"), out version));
    }
}

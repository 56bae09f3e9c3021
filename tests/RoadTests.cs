/*
 * Opens road.vcl, makes its corridor line the active road alignment, and checks stationing across
 * the equation, cross-sections, station stepping, station/offset lookup, and offset and
 * grade-offset geometry. Each Open call builds a new server and document, so tests do not share an
 * alignment. The road command test checks the same quantities through the example program's
 * printed output. Expected numbers are worked from the geometry described above the class.
 */
using System;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Example;
using Xunit;

// road.vcl: a line east from 2000,3000 (distances 1000 to 1100), then a left arc of radius 100 about
// 2100,3100; profile 50 + 1% from 1000; equation back 1080 = ahead 1100 (zone 2 station = distance + 20);
// template LS -8/-1.1, L -5/-0.1, C 0/0, R 5/-0.1, RS 8/-1.1.
public class RoadTests
{
    /// <summary>
    /// Station text in this format is written "station:zone", such as "1150:2".
    /// </summary>
    private static readonly object Plain = StationFormats.Plain;

    private static IGCAlignment Open() => Open(out _);

    /// <summary>
    /// Order matters: the server is initialised with a logger before the document is built, and
    /// shapes are loaded only after the file opens. Single requires exactly one corridor-line
    /// polyline, and the alignment made active is returned.
    /// </summary>
    private static IGCAlignment Open(out VclDocument document)
    {
        VCLServer server = new VCLServer();
        server.Initialize(new Logger());
        document = new VclDocument(server);
        Assert.True(document.OpenDocument(DcImportTests.Data("road.vcl"), true));
        ShapeStore store = new ShapeStore();
        document.LoadShapeObjects(store, null);
        return document.SetActiveRoadAlignment(store.Polylines.Single(p => p.Type == PolylineType.CorridorLine), true);
    }

    /// <summary>
    /// The result's x is the offset across the section and its y the elevation, as the (-8, 49.7)
    /// check below shows.
    /// </summary>
    private static NLLocation OnSection(IGCXSection section, IGCPoint point)
    {
        section.XSectionPlane.MapPointOntoXSection(point.Location, out NLLocation xs);
        return xs;
    }

    [Fact]
    public void RoadPrintsTheSectionAtAStationPastTheEquationAndTheStationOfAPoint()
    {
        string output = DcImportTests.Run("road", DcImportTests.Data("road.vcl"), "1150:2", "2050", "2996");
        // The end distance is 1257.08 = 1100 + 100 × π/2, a quarter-circle arc, which prints as
        // 1277.080 in zone 2.
        Assert.Contains("alignment MAIN: 1000.000:1 to 1277.080:2", output);
        // distance 1130, 30 m into the arc: 2100 + 100 sin 0.3, 3100 - 100 cos 0.3; R lies 5 m further out.
        Assert.Contains("cross-section at 1150.000:2: centre 2129.552021, 3004.466351, 51.3", output);
        // Slopes are taken outward from the centre line: C to R drops 0.1 over 5 m, giving -0.02.
        // L to LS drops 1 over 3 m, giving -0.333333.
        Assert.Contains("C (0, 51.3) at 2129.552021, 3004.466351, 51.3 to R (5, 51.2) at 2131.029622, 2999.689669, 51.2: slope -0.02", output);
        Assert.Contains("LS (-8, 50.2) at 2127.187859, 3012.109043, 50.2 to L (-5, 51.2) at 2128.07442, 3009.243034, 51.2: slope -0.333333", output);
        Assert.Contains("next 1160.000:2 at 2138.941834, 3007.893901, 51.4, previous 1140.000:2 at 2119.866933, 3001.993342, 51.2", output);
        // The point lies 4 m south of the line, before the equation, so it is in zone 1. Its
        // elevation is 50 + 1% × 50 = 50.5.
        Assert.Contains("point 2050, 2996: station 1050.000:1 at 2050, 3000, 50.5, offset 4", output);
    }

    [Fact]
    public void StationTextSectionsAndStepsFollowTheEquation()
    {
        IGCAlignment road = Open();
        // 1150:2 is distance 1150 - 20 = 1130. The equation distance 1080 prints as 1100 in zone 2
        // and parses back to 1080.
        Assert.Equal(1130.0, road.FromCustomString("1150:2", Plain), 6);
        Assert.Equal("1100.000:2", road.ToCustomString(1080.0, true, false, Plain).ToString());
        Assert.Equal(1080.0, road.FromCustomString(road.ToCustomString(1080.0, true, false, Plain).ToString(), Plain), 6);
        // An unknown zone, an empty zone and a non-numeric zone all give kMissingValue.
        Assert.Equal(NLConstants.kMissingValue, road.FromCustomString("1150:3", Plain));
        Assert.Equal(NLConstants.kMissingValue, road.FromCustomString("1150:", Plain));
        Assert.Equal(NLConstants.kMissingValue, road.FromCustomString("1150:x", Plain));

        IGCXSection section = road.GetXSection(new StationPoint(null, 1130.0));
        Assert.Equal(1130.0, section.Station, 6);
        // 50 + 1% × 130 = 51.3. Distance 900 lies before the start at 1000, so there is no
        // section.
        Assert.Equal(51.3, section.StationLoc.z, 6);
        Assert.Null(road.GetXSection(new StationPoint(null, 900.0)));

        // With a 20 m interval, stepping lands on multiples of 20. Nothing lies before the start,
        // so stepping back from 1000 gives null.
        road.StationInterval = 20.0;
        Assert.Equal(1080.0, road.GetNextStation(new StationPoint(null, 1070.0), false).Station, 6);
        Assert.Equal(1060.0, road.GetPreviousStation(new StationPoint(null, 1080.0), false).Station, 6);
        Assert.Null(road.GetPreviousStation(new StationPoint(null, 1000.0), false));
        road.StationInterval = 30.0;
        // from station 1110:2 the next round one is 1140:2 (distance 1120); the tangent point at 1100 comes first
        Assert.Equal(1100.0, road.GetNextStation(new StationPoint(null, 1090.0), false).Station, 6);
    }

    [Fact]
    public void SettingAnotherActiveAlignmentClosesThePreviousOne()
    {
        // Making the same alignment active again creates a new active alignment, which closes the
        // one Open returned.
        RoadAlignment first = (RoadAlignment)Open(out VclDocument document);
        document.SetActiveRoadAlignment(first.Alignment, true);
        Assert.False(first.IsOpened());
    }

    [Fact]
    public void OffsetsArePositiveRightOfTheDirectionOfTravel()
    {
        IGCAlignment road = Open();
        // 2996 is 4 m south of the line; south is right of eastward travel, so the offset is +4.
        Assert.True(road.GetStationOffsetOfPoint(new NLLocation(2050.0, 2996.0), out StationPoint at, out double offset, false));
        Assert.Equal(1050.0, at.Station, 6);
        Assert.Equal(4.0, offset, 6);
        // inside the left turn, 50√2 from the centre, 45 degrees into the arc
        Assert.True(road.GetStationOffsetOfPoint(new NLLocation(2150.0, 3050.0), out at, out offset, false));
        // The arc length is 100 × π/4 = 25π. The offset is negative because the point lies left of
        // travel, 100 - 50√2 ≈ 29.29 m inside the curve.
        Assert.Equal(1100.0 + 25.0 * Math.PI, at.Station, 6);
        Assert.Equal(-(100.0 - 50.0 * Math.Sqrt(2.0)), offset, 6);
        // E 1990 lies before the alignment's start, so no station is found.
        Assert.False(road.GetStationOffsetOfPoint(new NLLocation(1990.0, 3000.0), out at, out offset, false));

        // on the line running east, right is south; 6.5 m out is halfway down the side slope
        Assert.True(road.GetOffsetLoc(new StationPoint(null, 1050.0), 6.5, out NLLocation loc, out double axis));
        // At 1050 the crown is 50.5, R is 50.4 and RS is 49.4; halfway between R and RS, at 6.5 m
        // out, the elevation is 49.9.
        Assert.Equal(new[] { 2050.0, 2993.5, 49.9 }, new[] { loc.x, loc.y, loc.z }.Select(v => Math.Round(v, 6)));
    }

    [Fact]
    public void GradeOffsetsMoveSquareToEachSegmentOrStraightUp()
    {
        // At 1050 the crown is 50.5, LS is 49.4 and L is 50.4. The first point of each offset
        // polyline corresponds to LS.
        IGCXSection section = Open().GetXSection(new StationPoint(null, 1050.0));
        IGCPoint fromPlane = section.CreateGradeOffsetXSection(0.3, ShapeOffsetType.kOffsetFromPlane).GetPolylines(0).First().GetPoint(0);
        NLLocation xs = OnSection(section, fromPlane);
        // LS (-8, 49.4) to L (-5, 50.4) rises 1 in 3: 0.3 square below is (+0.3/√10, -0.9/√10)
        Assert.Equal(-8.0 + 0.3 / Math.Sqrt(10.0), xs.x, 6);
        Assert.Equal(49.4 - 0.9 / Math.Sqrt(10.0), xs.y, 6);
        // DeltaElevation keeps the offset at -8 and adds 0.3 to the elevation: 49.4 + 0.3 = 49.7.
        IGCPoint raised = section.CreateGradeOffsetXSection(0.3, ShapeOffsetType.DeltaElevation).GetPolylines(0).First().GetPoint(0);
        Assert.Equal(new[] { -8.0, 49.7 }, new[] { OnSection(section, raised).x, OnSection(section, raised).y }.Select(v => Math.Round(v, 6)));

        // the section's boundary lies on the map: 8 m either side of the centre 2050, 3000, from LS up to C
        NLBoundary boundary = section.Boundary;
        // x stays at 2050 because the section runs north–south across the eastward road. z spans
        // from the side-slope end at 49.4 up to the crown at 50.5.
        Assert.Equal(new[] { 2050.0, 2992.0, 49.4, 2050.0, 3008.0, 50.5 },
            new[] { boundary.MinLoc.x, boundary.MinLoc.y, boundary.MinLoc.z, boundary.MaxLoc.x, boundary.MaxLoc.y, boundary.MaxLoc.z }.Select(v => Math.Round(v, 6)));
    }
}

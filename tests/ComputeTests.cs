using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ComputeTests
{
    private static readonly string Output = DcImportTests.Run("compute", DcImportTests.Data("job.dc"));
    private static readonly string Resection = DcImportTests.Run("compute", DcImportTests.Data("resection.dc"));

    /// <summary>The computed north, east and elevation that the compute command prints for a point.</summary>
    private static double[] Position(string point, string output = null)
    {
        Match match = Regex.Match(output ?? Output, "point " + point + ": ResultCoordinate Grid N (\\S+) E (\\S+) Z (\\S+)");
        Assert.True(match.Success, output ?? Output);
        return Enumerable.Range(1, 3).Select(i => double.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
    }

    [Fact]
    public void ComputeDerivesSideshotsRadiallyFromTheOrientedStation()
    {
        // P2: 30 m at zenith 88 degrees, 45 degrees right of the backsight to CP2 (azimuth 0).
        double horizontal = 30 * Math.Sin(88 * Math.PI / 180);
        double[] p2 = Position("P2");
        Assert.Equal(2000 + horizontal * Math.Cos(Math.PI / 4), p2[0], 3);
        Assert.Equal(1000 + horizontal * Math.Sin(Math.PI / 4), p2[1], 3);
        Assert.Equal(100 + 30 * Math.Cos(88 * Math.PI / 180), p2[2], 3);
        Assert.Contains("point P3: no coordinate", Output);
        Assert.Matches("NotComputedPointError \\d+", Output);
    }

    [Fact]
    public void AReverseFaceReadingGivesTheDirectionOfItsNormalFace()
    {
        // P4 is read in face 2 only: 315 degrees is the direction 135.
        double[] p4 = Position("P4");
        Assert.Equal(2000 - 20 * Math.Sqrt(0.5), p4[0], 3);
        Assert.Equal(1000 + 20 * Math.Sqrt(0.5), p4[1], 3);
    }

    [Fact]
    public void AKnownPointKeepsItsBetterCoordinateWhenItIsAlsoObserved()
    {
        Assert.Equal(new double[] { 2100, 1000, 101 }, Position("CP2"));
    }

    [Fact]
    public void AMeanOfTwoFacesIsUsedForThePoint()
    {
        // P1 is observed in both faces at 90 and 270 degrees: one mean direction, east of the station.
        double[] p1 = Position("P1");
        Assert.Equal(2000, p1[0], 3);
        Assert.Equal(1050, p1[1], 3);
    }

    [Fact]
    public void AResectionPlacesTheStationWhereItWasObservedFrom()
    {
        // S1 at N 2020 E 1030 Z 100.5 observed four control points.
        double[] s1 = Position("S1", Resection);
        Assert.Equal(2020, s1[0], 0.005);
        Assert.Equal(1030, s1[1], 0.005);
        Assert.Equal(100.5, s1[2], 0.005);
    }

    [Fact]
    public void BearingsFromTwoOrientedStationsIntersectAtTheNewPoint()
    {
        // P5 at N 2060 E 1080 Z 100 was sighted without distances from S1 and CP2.
        double[] p5 = Position("P5", Resection);
        Assert.Equal(2060, p5[0], 0.005);
        Assert.Equal(1080, p5[1], 0.005);
        Assert.Equal(100, p5[2], 0.005);
        Assert.Contains("PointDerivedByBearingIntersection", Resection);
    }

    [Fact]
    public void ALineObservedForwardAndReverseGivesThePointFromBothEnds()
    {
        // P7 at N 1940 E 1120 Z 100.8 is sighted from CP4 and sights CP4 back.
        double[] p7 = Position("P7", Resection);
        Assert.Equal(1940, p7[0], 0.005);
        Assert.Equal(1120, p7[1], 0.005);
        Assert.Equal(100.8, p7[2], 0.005);
    }

    [Fact]
    public void TheOrientationIsTheMeanOfTheBacksights()
    {
        // Backsights to B (azimuth 0, read 0) and C (azimuth 90, read 90.002): orientation -0.001 degrees.
        double[] p = Position("P", DcImportTests.Run("compute", DcImportTests.Data("orientation.dc")));
        double azimuth = (45 - 0.001) * Math.PI / 180;
        Assert.Equal(100 * Math.Cos(azimuth), p[0], 4);
        Assert.Equal(100 * Math.Sin(azimuth), p[1], 4);
    }

    [Fact]
    public void TheSideshotMeanPlacesAPointShotTwiceAtItsMeanWhenTheSettingsAskForIt()
    {
        // P: 100 m at zenith 89 degrees, shot 4 mm long 0.002 degrees left, then 4 mm short 0.002 degrees right.
        // K, a known point, is shot twice too and stays computed from its coordinate.
        string file = DcImportTests.Data("sideshot.dc");
        string mean = DcImportTests.Run("compute", file, "HorizontalAndVertical");
        double horizontal = 100 * Math.Sin(89 * Math.PI / 180) * Math.Sqrt(0.5);
        double[] p = Position("P", mean);
        Assert.Equal(horizontal, p[0], 0.001);
        Assert.Equal(horizontal, p[1], 0.001);
        Assert.Equal(100 + 100 * Math.Cos(89 * Math.PI / 180), p[2], 0.001);
        Assert.Contains("PointDerivedFromWeightedMean point", mean);
        Assert.DoesNotContain("NotComputedPointError", mean);
        Assert.True(Math.Abs(Position("P", DcImportTests.Run("compute", file))[0] - horizontal) > 0.004);
    }
}

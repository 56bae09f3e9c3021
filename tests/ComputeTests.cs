using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ComputeTests
{
    private static readonly string Output = DcImportTests.Run("compute", DcImportTests.Data("job.dc"));

    /// <summary>The computed north, east and elevation that the compute command prints for a point.</summary>
    private static double[] Position(string point)
    {
        Match match = Regex.Match(Output, "point " + point + ": ResultCoordinate Grid N (\\S+) E (\\S+) Z (\\S+)");
        Assert.True(match.Success, Output);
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
}

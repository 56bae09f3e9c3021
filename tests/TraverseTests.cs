using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// traverse.dc: A (N 1000, E 1000, Z 100) oriented on BS (azimuth 270) to B (N 1050, E 1250, Z 100.06) closed on
/// FS (azimuth 0), through T1 and T2. Legs are the means of the reciprocal distances: 100.03, 50, 150.02 m, all level;
/// the angle at T1 is read 18" (0.005 deg) too large. By hand: B comes out N -0.013092, E +0.054363 and Z -0.06 off.
/// </summary>
public class TraverseTests
{
    private static readonly string Compass = Run("compass", "equal", "equal");
    private static readonly string Transit = Run("transit", "proportional", "proportional");
    private static readonly string Level = Run("compass", "proportional", "none");

    private static string Run(params string[] settings)
    {
        return DcImportTests.Run(new[] { "traverse", DcImportTests.Data("traverse.dc") }.Concat(settings).ToArray());
    }

    private static double[] Numbers(string output, string pattern)
    {
        MatchCollection matches = Regex.Matches(output, pattern);
        Assert.True(matches.Count > 0, output);
        return matches.SelectMany(m => m.Groups.Cast<Group>().Skip(1)).Select(g => double.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
    }

    private static void Near(double[] expected, double[] actual)
    {
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++)
        {
            Assert.Equal(expected[i], actual[i], 1e-5);
        }
    }

    [Fact]
    public void TraversePrintsTheReportWithTheHandComputedMisclosures()
    {
        // BS has a recorded azimuth; FS (closed on before a sideshot to P9) takes its azimuth from the coordinates.
        Assert.Contains("traverse Compass: A T1 T2 B from A to B", Compass);
        Assert.Contains("backsight BS azimuth 270, foresight FS azimuth 0", Compass);
        Assert.Contains("raw: angular 0.005, N -0.013092 E 0.054363 Z -0.06, horizontal 0.055917, length 300.05, precision 1:5366 (vertical 1:5001)", Compass);
        Assert.Contains("after angular adjustment: angular 0, N -0.001091 E 0.052182 Z -0.06", Compass);
        // The adjusted traverse closes: B takes the whole remaining misclosure.
        Assert.Contains("final: N 0 E 0 Z 0", Compass);
        Assert.Contains("station B: azimuth 360 (corrected by -0.005), N 1050 (0.001091) E 1250 (-0.052182), Z 100.06 (0.06)", Compass);
        Assert.Contains("fixed point BS CONTROL: N 1000 E 900 Z 100", Compass);
        Assert.Contains("fixed point B CONTROL: N 1050 E 1250 Z 100.06", Compass);
        Near(new[] { 1000.002546, 1100.012604, 100.02, 1050.002728, 1100.006090, 100.04 }, Numbers(Compass, "adjusted point T\\d STN: N (\\S+) E (\\S+) Z (\\S+)"));
    }

    [Fact]
    public void AnglesAreCorrectedEquallyOrByTheInverseLengthsOfTheirLegs()
    {
        // Equal: 18"/4 at each station. Proportional: weights 1/100.03, 1/100.03 + 1/50, 1/50 + 1/150.02, 1/150.02.
        // The report gives each azimuth's accumulated correction, in degrees.
        string pattern = "corrected by (\\S+)\\)";
        Near(new[] { -0.00125, -0.0025, -0.00375, -0.005 }, Numbers(Compass, pattern));
        Near(new[] { -0.000682, -0.002727, -0.004545, -0.005 }, Numbers(Transit, pattern));
    }

    [Fact]
    public void CompassSpreadsTheMisclosureByLegLengthAndTransitByCoordinateDifference()
    {
        // After the proportional angular correction the misclosure is E 0.051983 (N 0). Transit gives the 50 m
        // northward leg T1-T2 no share of it; compass gives it 50/300.05.
        Near(new[] { 1000.00119, 1100.009205, 1050.00119, 1100.011188 }, Numbers(Transit, "adjusted point T\\d STN: N (\\S+) E (\\S+) Z"));
        Near(new[] { 1000.00119, 1100.01267, 1050.00119, 1100.005991 }, Numbers(Level, "adjusted point T\\d STN: N (\\S+) E (\\S+) Z"));
    }

    [Fact]
    public void ElevationsAreCorrectedEquallyByLengthOrNotAtAll()
    {
        // 0.06 m over three legs: equally 0.02 a leg, or by 100.03 and 50 of 300.05 m; or left as carried.
        string pattern = "adjusted point T\\d STN: N \\S+ E \\S+ Z (\\S+)";
        Near(new[] { 100.02, 100.04 }, Numbers(Compass, pattern));
        Near(new[] { 100.020003, 100.030001 }, Numbers(Transit, pattern));
        Near(new[] { 100.0, 100.0 }, Numbers(Level, pattern));
        Assert.Contains("final: N 0 E 0 Z -0.06", Level);
    }

    [Fact]
    public void WithoutAChainOfThreeReciprocalStationsNothingIsAdjusted()
    {
        // Two stations (A and T1 only), and a file whose one station has no reciprocal observations.
        string twoStations = Path.Combine(Path.GetTempPath(), "traverse-two-stations.dc");
        File.WriteAllLines(twoStations, File.ReadLines(DcImportTests.Data("traverse.dc")).TakeWhile(line => !line.StartsWith("E0  T2")));
        Assert.StartsWith("adjusted: False", DcImportTests.Run("traverse", twoStations));
        Assert.StartsWith("adjusted: False", DcImportTests.Run("traverse", DcImportTests.Data("job.dc")));
    }
}

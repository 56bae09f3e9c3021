/*
 * Runs the area, stockpile, volume, surface and merge commands on small sample surfaces and checks
 * the printed areas, volumes and surface summaries against hand values. Volume above the reference
 * is reported as cut and volume below as fill, and in each case shown the total is the size of
 * their difference. Fewer than three points give the failure value -9.99E+27 in place of every
 * result.
 */
using System.IO;
using Xunit;
using static DcImportTests;

// Hand values: pyramid.txt is a 10 x 10 base at 0 with a 5 m apex (plan 100, faces 100·√2, volume 500/3);
// pad.txt is 20 x 10 flat at 102; design.vcl is a plane at 1.
public class VolumeTests
{
    [Fact]
    public void AreaStockpileAndVolumeOfThePyramid()
    {
        // 141.421356 is 100·√2, the four sloping faces together.
        Assert.Contains("surface built: True, surface area 141.421356", Run("area", Data("pyramid.txt")));
        // Against a base of 0 the whole pyramid is above it: cut 500/3 = 166.666667 and no fill.
        Assert.Contains("cut 166.666667, fill 0, total 166.666667", Run("stockpile", Data("pyramid.txt"), "0"));
        // Against 2 m with 10% fluff: above 2 is 36, below 2 is 200 - 500/3 + 36; each times 1.1.
        Assert.Contains("cut 39.6, fill 76.266667, total 36.666667", Run("volume", Data("pyramid.txt"), "2", "0.1"));
    }

    [Fact]
    public void SurfaceMeasuresThePointsAgainstTheDesignRaisedByTheOffset()
    {
        string output = Run("surface", Data("design.vcl"), Data("pyramid.txt"), "1");
        // The design plane at 1 raised by the offset 1 gives a reference at 2: cut 36 and fill 200
        // - 500/3 + 36 = 69.333333, with no fluff; their difference is the total, 33.333333.
        Assert.Contains("volume computed: True, cut 36, fill 69.333333, total 33.333333", output);
        Assert.Contains("surface info: True, base area 100, perimeter 40, surface area 141.421356", output);
        Assert.Contains("pyramid.volume.vcl: True", output);
        Assert.Contains("surface Surface_Volume_Isopach: 5 vertices, 4 triangles", output);
        // The volume surface is deleted again afterwards, leaving one surface in the project.
        Assert.Contains("surface deleted: True; surfaces left: 1", output);
    }

    [Fact]
    public void MergeKeepsTheMeasuredSurfaceInsideTheBoundaryAndTheInitialOutside()
    {
        string saved = Path.Combine(Path.GetTempPath(), "merge-test.vcl");
        string output = Run("merge", Data("initial.txt"), Data("measured.txt"), Data("boundary.txt"), saved);
        // Only the part of the output after "saved as" is checked for the merged surface.
        string merged = output.Substring(output.IndexOf("saved as"));
        Assert.Contains("measured: 4 triangles", output);
        Assert.Contains("surface SCS_Multi_surface_Merged_surface: 9 vertices, 12 triangles", merged);
        Assert.Contains("10,10,102 20,10,102 15,15,103", merged);
        Assert.Contains("30,0,100 10,10,102 0,0,100", merged);
        Assert.DoesNotContain("5,5,102", output);
        Assert.Contains(File.ReadAllLines(saved), line => line.StartsWith("surface"));
    }

    [Fact]
    public void FewerThanThreePointsGiveTheFailureValue()
    {
        // With two points no surface forms, so the area, and every volume below, prints as the
        // failure value.
        Assert.Contains("surface built: False, surface area -9.99E+27", Run("area", Data("twopoints.txt")));
        Assert.Contains("volume computed: False, cut -9.99E+27, fill -9.99E+27, total -9.99E+27", Run("volume", Data("twopoints.txt"), "0", "0"));
        Assert.Contains("volume computed: False, cut -9.99E+27", Run("surface", Data("design.vcl"), Data("twopoints.txt"), "0"));
    }

    [Fact]
    public void CutIsAboveTheReferenceAndFillBelow()
    {
        // The pad covers 20 × 10 = 200 at 102: against 100 that is 2 m of cut, 400; against 103 it
        // is 1 m of fill, 200; stockpile on the flat pad gives zero for all three.
        Assert.Contains("cut 400, fill 0, total 400", Run("volume", Data("pad.txt"), "100", "0"));
        Assert.Contains("cut 0, fill 200, total 200", Run("volume", Data("pad.txt"), "103", "0"));
        Assert.Contains("cut 0, fill 0, total 0", Run("stockpile", Data("pad.txt"), "0"));
    }
}

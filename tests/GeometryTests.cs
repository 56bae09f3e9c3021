/*
 * Checks the geometry command's printed report for a sample project, the static plane-intersection
 * helper on sloped and on parallel planes, and the exit code and messages when a project cannot be
 * opened or the section line misses the only surface.
 */
using System.IO;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Xunit;

public class GeometryTests
{
    [Fact]
    public void GeometryPrintsTheBuiltLineTheSnapInsAndThePlaneIntersection()
    {
        string output = DcImportTests.Run("geometry", DcImportTests.Data("geometry.vcl"));
        Assert.Contains("built line: 3 nodes, length 150", output);
        Assert.Contains("station 120: 100, 20, direction 1.570796", output);
        Assert.Contains("point 50,10: station 50, offset 10 VCLSide_Left", output);
        Assert.Contains("offset 5 right: 0, -5; 105, -5; 105, 50", output);
        Assert.Contains("elevation at 5,2.5: 2.5", output);
        Assert.Contains("section 0,5 to 10,5: 0, 5, 0; 5, 5, 5; 10, 5, 0", output);
        Assert.Contains("distance 1150 is station 1170 in zone 2, back to distance 1150", output);
        Assert.Contains("planes z=2 and x=3 meet along 3, -0, 2 to 3, 1, 2", output);
    }

    [Fact]
    public void SlopedPlanesMeetOnTheLineCommonToBoth()
    {
        // z = x and z = y meet on the line x = y = z.
        NLLocation from;
        NLLocation to;
        Assert.True(VclDocument.GetPlaneIntersectionLine(new NLLocation(0, 0, 0), new NLLocation(1, 0, 1), new NLLocation(0, 1, 0),
            new NLLocation(0, 0, 0), new NLLocation(0, 1, 1), new NLLocation(1, 0, 0), out from, out to));
        // A point on x = y = z has equal coordinates, and moving from `from` to `to` must change
        // x, y and z by the same amount; 9 is the number of decimal places compared.
        Assert.Equal(from.x, from.z, 9);
        Assert.Equal(from.y, from.z, 9);
        Assert.Equal(to.x - from.x, to.y - from.y, 9);
        Assert.Equal(to.x - from.x, to.z - from.z, 9);
        // Three points at z = 0 and three at z = 1 give two parallel planes, which share no line,
        // so the call returns false.
        Assert.False(VclDocument.GetPlaneIntersectionLine(new NLLocation(0, 0, 0), new NLLocation(1, 0, 0), new NLLocation(0, 1, 0),
            new NLLocation(0, 0, 1), new NLLocation(1, 0, 1), new NLLocation(0, 1, 1), out from, out to));
    }

    [Fact]
    public void AMissingProjectAndASurfaceTheSectionLineMissesAreReported()
    {
        StringWriter missing = new StringWriter();
        // Run returns 1 on failure and writes its messages to the writer it is given, so the test
        // reads the failure text from that StringWriter.
        Assert.Equal(1, Example.Program.Run(new[] { "geometry", DcImportTests.Data("missing.vcl") }, missing));
        Assert.Contains("cannot open " + DcImportTests.Data("missing.vcl"), missing.ToString());
        string far = Path.Combine(Path.GetTempPath(), "far-surface.vcl");
        // Every vertex of this surface lies between 100 and 120 in both plan axes, so the section
        // from 0,5 to 10,5 never crosses it; the command still prints the section line's message
        // and returns 1.
        File.WriteAllText(far, "project serial=1\nsurface serial=10 name=far vertices=100,100,1;120,100,2;120,120,3;100,120,1\n");
        StringWriter output = new StringWriter();
        Assert.Equal(1, Example.Program.Run(new[] { "geometry", far }, output));
        Assert.Contains("section 0,5 to 10,5: the line has no section on this surface", output.ToString());
    }
}

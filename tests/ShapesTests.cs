/*
 * Loads sample projects through a VCLServer and a VclDocument into a ShapeStore and checks which
 * points and polylines arrive. The server is initialized with a Logger before any document opens
 * and is disposed at the end of each test, and the Load helper opens, loads twice and closes a
 * document in that order. The tests cover the printed shapes report, items the walk leaves out or
 * keeps, refusal of unreadable files with the reason logged, and a save-and-reopen round trip that
 * must give the same shapes.
 */
using System.IO;
using System.Linq;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;
using Example;
using Xunit;

public class ShapesTests
{
    private static ShapeStore Load(VCLServer server, string file)
    {
        VclDocument document = new VclDocument(server);
        Assert.True(document.OpenDocument(file, true));
        ShapeStore store = new ShapeStore();
        Assert.True(document.LoadShapeObjects(store, null));
        // A second load of the open document hands the store the same shapes.
        ShapeStore again = new ShapeStore();
        Assert.True(document.LoadShapeObjects(again, null));
        Assert.Equal(Shapes(store), Shapes(again));
        // The store is returned after CloseDocument, so callers read shapes that outlive the open
        // document.
        document.CloseDocument();
        return store;
    }

    private static string[] Shapes(ShapeStore store)
    {
        // Builds a fingerprint of the store: each point as name and coordinates and each polyline
        // as label and segment count, joined without separators and kept in store order, so
        // comparing two fingerprints checks both contents and order.
        return store.Points.Select(p => p.Name + p.X + p.Y + p.Z).Concat(store.Polylines.Select(p => p.Label + p.SegmentCount)).ToArray();
    }

    [Fact]
    public void ShapesPrintsWhatTheStoreReceived()
    {
        string output = DcImportTests.Run("shapes", DcImportTests.Data("site.vcl"));
        Assert.Contains("server initialized: True", output);
        Assert.Contains("point EntityPoint CP1: 1000, 2000, 100", output);
        Assert.Contains("point ManholeNodePoint MH1: 1000, 2000, 101 Name=MH1 node Manhole, invert 98, rim 101, network STORM", output);
        Assert.Contains("polyline Polyline FENCE (HorizontalAlignment): 2 segments", output);
        Assert.Contains("NLCircularArc 1150,2000,100 to 1200,2050,100 stations 50 to 128.539816", output);
        Assert.Contains("polyline CorridorPolyline ROAD (CorridorLine)", output);
        Assert.Contains("polyline AlignmentPolyline RUN1 (kCompound): 2 segments", output);
        Assert.Contains("point LinkedInspectionPoint INV1D", output);
        Assert.Contains("point MeasuredInspectionPoint RIM1", output);
        Assert.Contains("Name=CP1 layer CONTROL, colour #000000, visible True", output);
        Assert.Contains("network STORM layer CONTROL, colour #FF0000, visible True", output);
        Assert.Contains("2 segments, layer none, colour #000000, visible True", output);
        // RIM1 is printed with visible False, so an item that is not visible can still reach the
        // report.
        Assert.Matches("RIM1: .* visible False", output);
    }

    [Fact]
    public void TheWalkLeavesOutHiddenLayersAndKeepsUnnamedItemsAndNodeKinds()
    {
        VCLServer server = new VCLServer();
        server.Initialize(new Logger());
        ShapeStore store = Load(server, DcImportTests.Data("site.vcl"));
        Assert.DoesNotContain(store.Points, p => p.Name == "OLD");
        // An unnamed polyline is kept with an empty label; the array that follows also fixes the
        // order in which the four node kinds reach the store.
        Assert.Contains(store.Polylines, p => p.Label == string.Empty && p.SegmentCount == 1);
        Assert.Equal(new[] { "ManholeNodePoint", "HeadwallNodePoint", "JunctionBoxNode", "UtilityNodePoint" },
            store.Points.OfType<IGCUtilityNodePoint>().Select(p => p.GetType().Name).ToArray());
        server.Dispose();
    }

    [Fact]
    public void AMissingOrBadProjectIsRefusedWithTheReasonLogged()
    {
        VCLServer server = new VCLServer();
        Logger logger = new Logger();
        server.Initialize(logger);
        // A path that does not open and a text file that is not a project both make OpenDocument
        // return false, and each case logs a line starting with Error that names the file.
        Assert.False(new VclDocument(server).OpenDocument(DcImportTests.Data("missing.vcl"), true));
        Assert.Contains(logger.Lines, line => line.StartsWith("Error") && line.Contains("missing.vcl"));
        Assert.False(new VclDocument(server).OpenDocument(DcImportTests.Data("notes.txt"), true));
        Assert.Contains(logger.Lines, line => line.StartsWith("Error") && line.Contains("notes.txt"));
        server.Dispose();
    }

    [Fact]
    public void ASavedProjectOpensToTheSameShapes()
    {
        VCLServer server = new VCLServer();
        server.Initialize(new Logger());
        VclDocument document = new VclDocument(server);
        document.OpenDocument(DcImportTests.Data("site.vcl"), true);
        string saved = Path.Combine(Path.GetTempPath(), "shapes-test.vcl");
        // The project is saved while its document is open and closed before both files are loaded
        // again through the same server; the round trip holds when the two fingerprints are equal.
        server.SaveAs(document.Project, saved, false);
        document.CloseDocument();
        ShapeStore original = Load(server, DcImportTests.Data("site.vcl"));
        ShapeStore reopened = Load(server, saved);
        Assert.Equal(Shapes(original), Shapes(reopened));
        server.Dispose();
    }
}

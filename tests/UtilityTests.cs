/*
 * Checks the utility command's report and the pipe, node and run objects loaded from utility.vcl.
 * The project is loaded once into a static ShapeStore that every test reads; small helpers find a
 * pipe by label, a node by name, and the design value a criterion computes at a location, chosen
 * by the text of its question. The tests trace invert, station and wall-based design values along
 * the pipes, bring a measured elevation to another place in the pipe, compare node values by kind,
 * and walk, station and side the run.
 */
using System;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;
using Example;
using Xunit;

// utility.vcl: P1 (circular, inside 0.6, wall 0.05) MH1 (1000,2000) -> JB1 (1040,2000), inverts 98 -> 97.6;
// P2 (rectangular, inside 0.8, wall 0.1) JB1 -> HW1 (1058,2024), inverts 97.5 -> 97.05; run RUN1 from station 100.
public class UtilityTests
{
    /// <summary>
    /// Built once, on first use of the class, and shared by every test, so tests only read it; if
    /// the project fails to open, the static initializer throws and every test in the class fails.
    /// </summary>
    private static readonly ShapeStore Store = Load();

    private static ShapeStore Load()
    {
        VCLServer server = new VCLServer();
        server.Initialize(new Logger());
        VclDocument document = new VclDocument(server);
        Assert.True(document.OpenDocument(DcImportTests.Data("utility.vcl"), true));
        ShapeStore store = new ShapeStore();
        document.LoadShapeObjects(store, null);
        return store;
    }

    private static IGCUtilityLinePolyline Pipe(ShapeStore store, string name)
    {
        // Single throws unless exactly one utility line carries the label, so a missing or
        // repeated name fails the test.
        return store.Polylines.OfType<IGCUtilityLinePolyline>().Single(p => p.Label == name);
    }

    private static IGCUtilityNodePoint Node(string name)
    {
        return Store.Points.OfType<IGCUtilityNodePoint>().Single(p => p.Name == name);
    }

    private static DesignValue Value(IGCUtilityObject item, string question, NLLocation at)
    {
        // Takes .Value of the computed result, so a criterion that computes nothing throws here;
        // tests that expect no value call ComputePropertyValue themselves and assert null.
        return item.InspectionCollection.Single(c => c.CriteriaQuestion.ToString() == question).ComputePropertyValue(at).Value;
    }

    [Fact]
    public void UtilityPrintsInvertsStationsNodesAndDesignValues()
    {
        string output = DcImportTests.Run("utility", DcImportTests.Data("utility.vcl"));
        Assert.Contains("networks: 2, node types: Manhole, JunctionBox, Headwall, Fitting", output);
        // P2 runs from JB1 (1040,2000) to HW1 (1058,2024): steps 18 and 24 give length 30, and
        // inverts 97.5 to 97.05 drop 0.45, so slope is -0.45 / 30 = -0.015.
        Assert.Contains("pipe P2 Rectangular (STORM Gravity) JB1 to HW1: length 30, slope -0.015", output);
        // 1044.5, 2006 is 4.5 of 18 and 6 of 24 along P2, 7.5 m: invert 97.5 - 0.015 × 7.5 =
        // 97.3875; the run starts at 100 and P1 is 40 m, so station 140 + 7.5 = 147.5.
        Assert.Contains("  at 1044.5, 2006: invert 97.3875, run station 147.5", output);
        Assert.Contains("  criterion 3 Crown: Elevation Crown 98.275 tolerance 0.03 at 1049, 2012", output);
        Assert.Contains("  criterion 5 BoxLength: Length DseHorizontal 1.3 tolerance 0.02", output);
        Assert.Contains("  criterion 10 Depth: unrecognized: VCLError_Inspections_UnrecognizedPipeProperty", output);
        Assert.Contains("  collection COVERCHECKS: 2 criteria\n  criterion 1 Cover: unrecognized", output.Replace("\r", ""));
        Assert.Contains("  collection NOSUCH: 0 criteria", output);
        Assert.Contains("  node HW1: station 170, tangent 0.927295, JB1 on kLeftSide", output);
        Assert.Contains("  Invert: Elevation Invert 97.8 tolerance 0.02 at 1020, 2000; measured as Invert 98.52, Flowline 98.47, Crown 97.82", output);
        Assert.DoesNotContain("error", output);
    }

    [Fact]
    public void PipeDesignValuesFollowTheShapeAndWallsOfThePipe()
    {
        NLLocation middle = new NLLocation(1049, 2012);
        IGCUtilityLinePolyline box = Pipe(Store, "P2");
        // The midpoint of P2 is 15 m along: elevation 97.5 - 0.225 = 97.275 and station 140 + 15 =
        // 155. Flowline adds one wall (97.375), and crown adds two walls and the inside height,
        // 0.1 + 0.8 + 0.1, giving 98.275.
        Assert.Equal(97.275, box.Elevation(middle), 9);
        Assert.Equal(155, box.Station(middle), 9);
        Assert.Equal(97.375, Value(box, "Flowline", middle).AsDouble, 9);
        Assert.Equal(98.275, Value(box, "Crown", middle).AsDouble, 9);
        // The same rule on P1 at its midpoint: invert 97.8 plus 0.05 + 0.6 + 0.05 gives a crown of
        // 98.5.
        Assert.Equal(98.5, Value(Pipe(Store, "P1"), "Crown", new NLLocation(1020, 2000)).AsDouble, 9);
        Assert.Null(box.InspectionCollection.Single(c => c.CriteriaQuestion.ToString() == "Diameter").ComputePropertyValue(middle));
        Assert.Equal(1.2, Value(box, "Width", middle).AsDouble, 9);
        Assert.Equal(DesignValueTypes.Unrecognized, Value(box, "Depth", middle).Type);
        DesignValue slope = Value(box, "Slope", middle);
        Assert.Equal(-0.015, slope.AsDouble, 9);
        Assert.Equal(Math.Tan(0.005), slope.Tolerance.Value, 9);
        DesignValue minimum = Value(box, "MinimumSlope", middle);
        Assert.Equal(Math.Tan(0.01), minimum.AsDouble, 9);
        // The minimum slope carries no tolerance, while the slope above does.
        Assert.Null(minimum.Tolerance);
        // The criteria come back in the order of their Order numbers, 1 to 10.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, box.InspectionCollection.Select(c => c.Order));
    }

    [Fact]
    public void AMeasuredElevationIsBroughtToTheDesignPlace()
    {
        NLLocation at = new NLLocation(1020, 2000);
        IGCInspectionDesignCriterion invert = Pipe(Store, "P1").InspectionCollection.First(c => c.CriteriaQuestion.ToString() == "Invert");
        DesignValue design = invert.ComputePropertyValue(at).Value;
        // At the P1 midpoint a reading of 98.52 taken as invert stays 98.52; taken at the crown it
        // drops by 0.05 + 0.6 + 0.05 to 97.82, and at the flowline by one 0.05 wall to 98.47.
        Assert.Equal(98.52, invert.AdjustElevation(design, DesignValueSubTypes.Invert, 98.52).Value, 9);
        Assert.Equal(97.82, invert.AdjustElevation(design, DesignValueSubTypes.Crown, 98.52).Value, 9);
        Assert.Equal(98.47, invert.AdjustElevation(design, DesignValueSubTypes.Flowline, 98.52).Value, 9);
        // A missing reading gives null, and a place that is not part of a pipe throws
        // ArgumentOutOfRangeException.
        Assert.Null(invert.AdjustElevation(design, DesignValueSubTypes.Crown, null));
        Assert.Throws<ArgumentOutOfRangeException>(() => invert.AdjustElevation(design, DesignValueSubTypes.DseRim, 98.52));
        IGCInspectionDesignCriterion floor = Node("MH1").InspectionCollection.First(c => c.CriteriaQuestion.ToString() == "Floor");
        DesignValue floorValue = floor.ComputePropertyValue(Node("MH1").Location).Value;
        Assert.Equal(98.03, floor.AdjustElevation(floorValue, DesignValueSubTypes.DseInvert, 98.03).Value, 9);
        // For the node's Floor criterion an invert reading passes through unchanged, while a rim
        // reading gives null rather than throwing.
        Assert.Null(floor.AdjustElevation(floorValue, DesignValueSubTypes.DseRim, 98.03));
    }

    [Fact]
    public void NodeDesignValuesDependOnTheNodeKind()
    {
        IGCUtilityNodePoint manhole = Node("MH1");
        IGCUtilityNodePoint box = Node("JB1");
        IGCUtilityNodePoint headwall = Node("HW1");
        Assert.Equal(101.0, Value(manhole, "Rim", manhole.Location).AsDouble, 9);
        Assert.Equal(98.6, Value(box, "Rim", box.Location).AsDouble, 9);
        // The headwall computes no rim value, so its Rim criterion returns null.
        Assert.Null(headwall.InspectionCollection.First(c => c.CriteriaQuestion.ToString() == "Rim").ComputePropertyValue(headwall.Location));
        Assert.Equal(1.4, Value(manhole, "Diameter", manhole.Location).AsDouble, 9);
        Assert.Equal(1.3, Value(box, "BoxLength", box.Location).AsDouble, 9);
        Assert.Equal(1.1, Value(box, "BoxWidth", box.Location).AsDouble, 9);
        Assert.Equal(0.25, Value(manhole, "OffsetAngle", manhole.Location).AsDouble, 9);
        Assert.Equal(0.7, Value(box, "OffsetAngle", box.Location).AsDouble, 9);
        // For a position value AsDouble holds the northing (2000) and Easting holds the easting
        // (1040), the node's two plan coordinates.
        DesignValue position = Value(box, "Position", box.Location);
        Assert.Equal(2000, position.AsDouble, 9);
        Assert.Equal(1040, position.Easting, 9);
    }

    [Fact]
    public void TheRunIsStationedWalkedAndSidedFromItsNodes()
    {
        IGCUtilityRunPolyline run = Store.Polylines.OfType<IGCUtilityRunPolyline>().Single();
        Assert.Equal(100, run.StationOrigin, 9);
        // The run starts at 100, and P1 (40 m) plus P2 (30 m) bring it to 170.
        Assert.Equal(170, run.EndStation, 9);
        // P1 is circular and P2 rectangular, so the run reports both flags together.
        Assert.Equal(SupportedUtilityLineType.Circular | SupportedUtilityLineType.Rectangular, run.LineTypes);
        // The walk alternates node and pipe, MH1, P1, JB1, P2, and Assert.Same checks that it
        // returns the very objects held in the store.
        IGCShapeObject item = run.GetFirstObject();
        Assert.Same(Node("MH1"), item);
        Assert.True(run.GetNextObject(item, out item));
        Assert.Same(Pipe(Store, "P1"), item);
        Assert.True(run.GetNextObject(item, out item));
        Assert.Same(Node("JB1"), item);
        Assert.True(run.GetNextObject(item, out item));
        Assert.Same(Pipe(Store, "P2"), item);
        // The tangent at HW1 follows P2's 18 by 24 plan step, Atan2(24, 18), which the report
        // prints as 0.927295.
        Assert.Equal(Math.Atan2(24, 18), run.GetStationTangentOfNode(Node("HW1")).Value, 6);
        Assert.Equal(NLMath.SideType.kLeftSide, run.GetSideOffPolyline(Node("JB1"), Node("MH1").Location));
        Assert.Equal(NLMath.SideType.kRightSide, run.GetSideOffPolyline(Node("JB1"), Node("HW1").Location));
        // For V1 the run returns no side, which comes back as null.
        Assert.Null(run.GetSideOffPolyline(Node("V1"), Node("MH1").Location));
    }
}

/*
 * Adjusts a traverse read from a DC file and prints the outcome. The adjustment type and the
 * angular and vertical error distributions come from the arguments. The server is started with a
 * logger so its messages can be echoed. The traverse project's import both reads the file and
 * adjusts it, filling a report. That report is then written section by section: the header, the
 * misclosures before adjustment, after angular adjustment and final, each station's corrections
 * and reduced distances, then the fixed and adjusted points.
 */
using System;
using System.IO;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Data.RawData;

namespace Example
{
    public static partial class Program
    {
        // The field program adjusts the traverse of a DC file and shows the report.
        // traverse FILE [compass|transit] [ANGULAR equal|proportional|none] [VERTICAL equal|proportional|none]
        private static int Traverse(string[] args, TextWriter output)
        {
            TraverseAdjustmentSettings settings = new TraverseAdjustmentSettings();
            // Enum.Parse ignores case here, so transit, Transit and TRANSIT all match. A word that
            // names no member throws rather than falling back. A missing argument defaults to
            // Compass or Equal.
            settings.AdjustmentType = (TravAdjust)Enum.Parse(typeof(TravAdjust), args.Length > 2 ? args[2] : "Compass", true);
            settings.AngularDistribution = (ErrorDistributionMethod)Enum.Parse(typeof(ErrorDistributionMethod), args.Length > 3 ? args[3] : "Equal", true);
            settings.VerticalDistribution = (ErrorDistributionMethod)Enum.Parse(typeof(ErrorDistributionMethod), args.Length > 4 ? args[4] : "Equal", true);
            // ScaleFactor is static, so this value holds for every traverse the process adjusts
            // afterwards. It is set before the import runs.
            VclTraverseSettings.ScaleFactor = 1.0;
            VCLServer server = new VCLServer();
            Logger logger = new Logger();
            server.Initialize(logger);
            IVCLTraverseProject project = server.AddTraverseProject();
            TraverseReport report;
            // When report comes back non-null, every section below is printed even if done is
            // false. The exit code still follows done.
            bool done = project.ImportDCForTraverse(args[1], settings, out report);
            output.WriteLine("adjusted: {0}", done);
            // The log is echoed before the report is checked, so import messages appear even on
            // the early return.
            logger.Lines.ForEach(line => output.WriteLine("log {0}", line));
            // A null report leaves nothing to print, and this path returns 1 whatever done was.
            if (report == null)
            {
                return 1;
            }
            TraverseReportHeader header = report.Header;
            output.WriteLine("traverse {0}: {1} from {2} to {3}; angles {4}, elevations {5}", header.AdjustmentType, string.Join(" ", header.Stations),
                header.StartingPointId, header.EndPointId, header.AngularDistribution, header.VerticalDistribution);
            output.WriteLine("backsight {0} azimuth {1}, foresight {2} azimuth {3}", header.BacksightPointId, Degrees(header.BacksightAzimuth),
                header.ForesightPointId, Degrees(header.ForesightAzimuth));
            TraverseReportBeforeAdjustment before = report.BeforeAdjustment;
            // Precisions are ratios, printed unformatted after 1:.
            output.WriteLine("raw: angular {0}, N {1} E {2} Z {3}, horizontal {4}, length {5}, precision 1:{6} (vertical 1:{7})",
                Degrees(before.AngularMisclosureBefore), Number(before.NorthingMisclosureBefore), Number(before.EastingMisclosureBefore),
                Number(before.VerticalMisclosureBefore), Number(before.HorizontalMisclosureBefore), Number(before.TraverseLength),
                before.HorizontalPrecisionBefore, before.VerticalPrecisionBefore);
            TraverseReportAfterAngularAdjustment mid = report.AfterAngularAdjustment;
            output.WriteLine("after angular adjustment: angular {0}, N {1} E {2} Z {3}, horizontal {4}, precision 1:{5} (vertical 1:{6})",
                Degrees(mid.AngularMisclosureMid), Number(mid.NorthingMisclosureMid), Number(mid.EastingMisclosureMid), Number(mid.VerticalMisclosureMid),
                Number(mid.HorizontalMisclosureMid), mid.HorizontalPrecisionMid, mid.VerticalPrecisionMid);
            TraverseReportAfterDistanceAdjustment final = report.AfterDistanceAdjustment;
            // The final section carries only the northing, easting and vertical misclosures, with
            // no angular or precision values.
            output.WriteLine("final: N {0} E {1} Z {2}", Number(final.NorthingMisclosureFinal), Number(final.EastingMisclosureFinal), Number(final.VerticalMisclosureFinal));
            foreach (StationReport station in report.StationReports)
            {
                // Horizontal and vertical adjustments are read from public fields of each station
                // report. Each value is printed with the correction applied to it in parentheses.
                StationReportHorizontalAdjustment h = station.m_HAdjustment;
                output.WriteLine("station {0}: azimuth {1} (corrected by {2}), N {3} ({4}) E {5} ({6}), Z {7} ({8})", h.FromStationName,
                    Degrees(h.AdjustedAzimuth), Degrees(h.AzimuthAdjusted), Number(h.AdjustedNorthing), Number(h.NorthingAdjustment),
                    Number(h.AdjustedEasting), Number(h.EastingAdjustment), Number(station.m_VAdjustment.adjustedVertical), Number(station.m_VAdjustment.verticalAdjustment));
                StationReportReducedHorizontalDistance hd = station.m_ReducedHDReport;
                StationReportReducedVerticalDistance vd = station.m_ReducedVDReport;
                // Each reduced distance prints four values: the meaned forward distance first,
                // then the reverse distance, the forward component and the reciprocal component.
                output.WriteLine("  horizontal distance {0}: back {1}, forward {2}, reciprocal {3}; height difference {4}: back {5}, forward {6}, reciprocal {7}",
                    Number(hd.meanedForwardDistanceHz), Number(hd.reverseDistanceHz), Number(hd.forwardComponentHz), Number(hd.reciprocalComponentHz),
                    Number(vd.meanedForwardDistanceVt), Number(vd.reverseDistanceVt), Number(vd.forwardComponentVt), Number(vd.reciprocalComponentVt));
            }
            foreach (TraverseResultPoint point in report.FixedPoints)
            {
                // Location.y is printed as northing and Location.x as easting, and the same holds
                // for adjusted points below.
                output.WriteLine("fixed point {0} {1}: N {2} E {3} Z {4}", point.PointId, point.Code, Number(point.Location.y), Number(point.Location.x), Number(point.Location.z));
            }
            foreach (TraverseResultPoint point in report.AdjustedPoints)
            {
                output.WriteLine("adjusted point {0} {1}: N {2} E {3} Z {4}", point.PointId, point.Code, Number(point.Location.y), Number(point.Location.x), Number(point.Location.z));
            }
            server.Dispose();
            return done ? 0 : 1;
        }

        /// <summary>
        /// Converts radians to degrees before formatting: π/2 becomes 90 and π becomes 180.
        /// </summary>
        private static string Degrees(double radians)
        {
            return Number(radians * 180.0 / Math.PI);
        }
    }
}

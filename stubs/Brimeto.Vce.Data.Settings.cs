// Stand-in for the office program's computation settings (Brimeto.Vce.Data.Settings). Not the real one:
// only the members that the project's code uses, written from its callers. Lengths in metres, angles in radians.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Core.Components;

namespace Brimeto.Vce.Data.Settings
{
    public enum SideshotCalculationMethod
    {
        None = 0,
        Inverse = 1,
        HorizontalAndVertical = 2,
        InverseAndHorizontalAndVertical = 3,
    }

    /// <summary>
    /// A value read from the settings by key. The keys arrive empty (hidden strings), so no key is
    /// told apart: the value converts to the plain default of the type the caller asks for.
    /// </summary>
    /// <summary>A stored setting, read as the type the caller needs; a setting never stored reads as NaN or no error.</summary>
    public struct SettingValue
    {
        private readonly object value;

        public SettingValue(object value)
        {
            this.value = value;
        }

        public static explicit operator double(SettingValue setting)
        {
            return setting.value is double ? (double)setting.value : double.NaN;
        }

        public static explicit operator ProportionalError(SettingValue setting)
        {
            return setting.value is ProportionalError ? (ProportionalError)setting.value : new ProportionalError(0.0, 0.0);
        }
    }

    /// <summary>The project's computation settings.</summary>
    public class CompSettings
    {
        private static readonly ConditionalWeakTable<Project, CompSettings> settings = new ConditionalWeakTable<Project, CompSettings>();

        private readonly Project site;

        private CompSettings(Project site)
        {
            this.site = site;
        }

        public static CompSettings ProvideSettingsObject(Project project)
        {
            return settings.GetValue(project, p => new CompSettings(p));
        }

        public object GetSite()
        {
            return site;
        }

        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "gen.sv.compare_within.X", 0.05 },
            { "gen.sv.compare_within.dE", 0.05 },
        };

        public void SetParameter(string key, object value)
        {
            parameters[key] = value;
        }

        public SettingValue GetParameter(string key)
        {
            object value;
            parameters.TryGetValue(key, out value);
            return new SettingValue(value);
        }

        public SettingValue GetParameterOnLevel(string key, CoordQuality quality)
        {
            return GetParameter(key);
        }

        public double MeanProjectElevation { get; set; } = 0.0;

        public double DefaultEarthRadius { get; set; } = 6378137.0;

        public bool TraverseUseWeightedAverage { get; set; }

        public double TraverseStaticCompareHzTolerance { get; set; } = 0.01;

        public double TraverseStaticCompareVtTolerance { get; set; } = 0.01;

        /// <summary>Angular misclosure allowed per station (10 seconds of arc).</summary>
        public double TraverseMaxAngleMisclosePerStation { get; set; } = 10.0 / 206264.80624709636;

        /// <summary>Smallest precision ratio (traverse length / misclosure) accepted.</summary>
        public double TraverseMinHzAccuracy { get; set; } = 5000.0;

        public double TraverseMinVtAccuracy { get; set; } = 5000.0;

        /// <summary>Largest spread of bearings that are averaged (one minute of arc).</summary>
        public double MaxHAAzimuthDifference { get; set; } = 60.0 / 206264.80624709636;

        /// <summary>Smallest angle between two intersecting rays (15 degrees).</summary>
        public double MinIntAngle { get; set; } = 15.0 * System.Math.PI / 180.0;

        public double MaxIntStrengthOfFigure { get; set; } = 5.0;

        public double MaxIntAngleHzResidual { get; set; } = 0.001;

        public double MaxIntAngleVtResidual { get; set; } = 0.001;
    }

    /// <summary>The project's default observation errors.</summary>
    public class ComputationDefaultSettings
    {
        private static readonly ConditionalWeakTable<Project, ComputationDefaultSettings> settings = new ConditionalWeakTable<Project, ComputationDefaultSettings>();

        public static ComputationDefaultSettings ProvideObject(Project project)
        {
            return settings.GetValue(project, p => new ComputationDefaultSettings());
        }

        public TotalStationDefaultErrors TotalStationDefaultErrors { get; } = new TotalStationDefaultErrors();

        public GNSSDefaultErrors GNSSDefaultErrors { get; } = new GNSSDefaultErrors();

        public SideshotCalculationMethod SideshotCalculationMethod { get; set; }
    }

    public class TotalStationDefaultErrors
    {
        public bool AlwaysUseDefaultCenteringErrors { get; set; }

        public bool AlwaysUseDefaultMeasurementErrors { get; set; }

        public double InstrumentCenteringError { get; set; } = 0.001;

        public double TargetCenteringError { get; set; } = 0.001;

        /// <summary>Five seconds of arc.</summary>
        public double HorizontalCircleReadingSdev { get; set; } = 5.0 / 206264.80624709636;

        /// <summary>Five seconds of arc.</summary>
        public double VerticalAngleSdev { get; set; } = 5.0 / 206264.80624709636;

        /// <summary>3 mm + 2 ppm.</summary>
        public ProportionalError SlopeDistanceSdev { get; set; } = new ProportionalError(0.003, 2.0);
    }

    public class GNSSDefaultErrors
    {
        /// <summary>Per horizontal axis: 10 mm + 1 ppm.</summary>
        public ProportionalError HorizontalError { get; set; } = new ProportionalError(0.010, 1.0);

        /// <summary>20 mm + 1 ppm.</summary>
        public ProportionalError VerticalError { get; set; } = new ProportionalError(0.020, 1.0);

        /// <summary>Diagonal north/east/height covariance of a vector of the given length.</summary>
        public SymmetricMatrix GetDefaultCovarianceNEH(double vectorLength)
        {
            double horizontal = HorizontalError.Offset + HorizontalError.Scale * 1e-6 * vectorLength;
            double vertical = VerticalError.Offset + VerticalError.Scale * 1e-6 * vectorLength;
            SymmetricMatrix covariance = new SymmetricMatrix(3);
            covariance.SetAllElementsTo(0.0);
            covariance[0, 0] = horizontal * horizontal;
            covariance[1, 1] = horizontal * horizontal;
            covariance[2, 2] = vertical * vertical;
            return covariance;
        }
    }
}

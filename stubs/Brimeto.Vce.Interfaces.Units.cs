// Stand-in for the office program's unit interfaces (Brimeto.Vce.Interfaces.Units). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Globalization;

namespace Brimeto.Vce.Interfaces.Units
{
    public enum LinearType
    {
        Meters = 0,
        International_Feet = 1,
        Feet = International_Feet,
        US_Survey_Feet = 2,
    }

    public enum AngularType
    {
        Degrees = 0,
        Gon = 1,
        Gradians = 2,
    }

    public enum PressureType
    {
        Pascals = 0,
        SI_MilliBar = 1,
        Inches_Mercury = 2,
    }

    public enum TemperatureType
    {
        Fahrenheit = 0,
        Celsius = 1,
    }

    /// <summary>A unit that formats a value (lengths in metres, angles in radians) as text.</summary>
    public interface IGeneric
    {
        string Format(double value);
    }

    public interface ILinear
    {
        double Convert(LinearType from, double value, LinearType to);
    }

    public interface IAngular : IGeneric
    {
        AngularType DisplayType { get; }
    }

    public interface IPressure
    {
        PressureType DisplayType { get; }
    }

    public interface ITemperature
    {
        TemperatureType DisplayType { get; }
    }

    public interface IUnits
    {
        ILinear Linear { get; }

        IAngular Angular { get; }

        IAngular Azimuth { get; }

        IPressure Pressure { get; }

        ITemperature Temperature { get; }
    }

    public class LinearUnit : ILinear
    {
        public double Convert(LinearType from, double value, LinearType to)
        {
            return value * MetresPer(from) / MetresPer(to);
        }

        private static double MetresPer(LinearType unit)
        {
            switch (unit)
            {
                case LinearType.Meters:
                    return 1.0;
                case LinearType.International_Feet:
                    return 0.3048;
                case LinearType.US_Survey_Feet:
                    return 1200.0 / 3937.0;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(unit));
            }
        }
    }

    /// <summary>Angles shown in decimal degrees, four decimals.</summary>
    public class DegreesUnit : IAngular
    {
        public AngularType DisplayType => AngularType.Degrees;

        public string Format(double value)
        {
            return (value * 180.0 / System.Math.PI).ToString("F4", CultureInfo.InvariantCulture);
        }
    }

    public class PressureUnit : IPressure
    {
        public PressureUnit(PressureType displayType)
        {
            DisplayType = displayType;
        }

        public PressureType DisplayType { get; }
    }

    public class TemperatureUnit : ITemperature
    {
        public TemperatureUnit(TemperatureType displayType)
        {
            DisplayType = displayType;
        }

        public TemperatureType DisplayType { get; }
    }

    /// <summary>The project's units: metres, degrees, millibar, Celsius.</summary>
    public class ProjectUnits : IUnits
    {
        public ILinear Linear { get; } = new LinearUnit();

        public IAngular Angular { get; } = new DegreesUnit();

        public IAngular Azimuth { get; } = new DegreesUnit();

        public IPressure Pressure { get; } = new PressureUnit(PressureType.SI_MilliBar);

        public ITemperature Temperature { get; } = new TemperatureUnit(TemperatureType.Celsius);
    }
}

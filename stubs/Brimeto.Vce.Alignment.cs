// Stand-in for the office program's alignments (Brimeto.Vce.Alignment). Not the real one:
// only the members that the project's code uses, written from its callers.
// A distance is a station of the alignment's polyseg (its plan length from its StartStation); a
// station is the value shown to the user in a zone. Zones are numbered from 1: zone 1 runs up to
// the first equation and there the station equals the distance; equation k (Back, Ahead) ends zone k
// at station Back and starts zone k + 1 at station Ahead. Station.Zone and Station.UserZone are both
// that number.
using System.Collections.Generic;
using Brimeto.Vce.Alignment.Parameters;
using Brimeto.Vce.Interfaces.SnapIn;
using PolySeg = Brimeto.Vce.Geometry.PolySeg.PolySeg;

namespace Brimeto.Vce.Alignment
{
    public interface IStation
    {
        double Value { get; }

        int Zone { get; }
    }

    public interface IStationEquation
    {
        double Back { get; }

        double Ahead { get; }
    }

    public class StationEquation : IStationEquation
    {
        public StationEquation(double back, double ahead)
        {
            Back = back;
            Ahead = ahead;
        }

        public double Back { get; }

        public double Ahead { get; }
    }

    public class StationEquationTable
    {
        private const double MissingValue = -9.99e+27;

        private readonly List<IStationEquation> equations = new List<IStationEquation>();

        public int Count => equations.Count;

        /// <summary>The equation at <paramref name="index"/>, or null outside the table.</summary>
        public IStationEquation this[int index] => index >= 0 && index < equations.Count ? equations[index] : null;

        /// <summary>Appends an equation; equations are kept in the order they lie along the alignment.</summary>
        public void Add(double back, double ahead)
        {
            equations.Add(new StationEquation(back, ahead));
        }

        /// <summary>The station and zone of a distance (undefined for a missing distance).</summary>
        public IStation DistanceToStation(double distance)
        {
            if (double.IsNaN(distance) || distance == MissingValue)
            {
                return new Station(double.NaN);
            }
            int zone = 1;
            double value = distance;
            for (int k = 0; k < equations.Count; k++)
            {
                double at = EquationDistance(k);
                if (distance < at)
                {
                    break;
                }
                zone = k + 2;
                value = equations[k].Ahead + (distance - at);
            }
            return new Station(value, zone);
        }

        /// <summary>The distance of a station in its zone; -9.99e27 for a zone the table does not have.</summary>
        public double StationToDistance(IStation station)
        {
            int zone = station.Zone;
            if (zone < 1 || zone > equations.Count + 1)
            {
                return MissingValue;
            }
            if (zone == 1)
            {
                return station.Value;
            }
            return EquationDistance(zone - 2) + (station.Value - equations[zone - 2].Ahead);
        }

        /// <summary>The distance at which equation <paramref name="k"/> lies.</summary>
        private double EquationDistance(int k)
        {
            double distance = equations[0].Back;
            for (int i = 1; i <= k; i++)
            {
                distance += equations[i].Back - equations[i - 1].Ahead;
            }
            return distance;
        }
    }

    public class AlignmentBase : ISnapIn
    {
        public string Name { get; set; }
    }

    /// <summary>The plan geometry of an alignment (stationed from its StartStation) and its station equations.</summary>
    public class HorizontalAlignment : AlignmentBase
    {
        private readonly PolySeg geometry;

        public HorizontalAlignment(string name, PolySeg geometry)
        {
            Name = name;
            this.geometry = geometry;
            StationTable = new StationEquationTable();
        }

        /// <summary>The station equations (add them here; empty when the alignment has none).</summary>
        public StationEquationTable StationTable { get; }

        public PolySeg Geometry => geometry;

        public PolySeg ComputePolySeg()
        {
            return geometry.Copy();
        }
    }

    /// <summary>A horizontal alignment with its vertical profile (a vertical polyseg: X = distance, Y = elevation; may be null).</summary>
    public class ProfileView : ISnapIn
    {
        public ProfileView(uint serialNumber, HorizontalAlignment horizontalAlignment, PolySeg verticalPolySeg)
        {
            SerialNumber = serialNumber;
            HorizontalAlignment = horizontalAlignment;
            VerticalPolySeg = verticalPolySeg;
        }

        public uint SerialNumber { get; }

        public HorizontalAlignment HorizontalAlignment { get; }

        public PolySeg VerticalPolySeg { get; }

        /// <summary>The profile's elevation at a distance; NaN without a profile.</summary>
        internal double ElevationAt(double distance)
        {
            if (VerticalPolySeg == null || VerticalPolySeg.NumberOfNodes == 0)
            {
                return double.NaN;
            }
            return VerticalPolySeg.Linearize(1e-4, 1e-4, 0.0, null, false).ProfileElevation(distance);
        }

        /// <summary>The centre line: the horizontal geometry with the profile's elevation at each node.</summary>
        public PolySeg ComputePolySeg()
        {
            PolySeg polySeg = HorizontalAlignment.ComputePolySeg();
            if (VerticalPolySeg != null && VerticalPolySeg.NumberOfNodes > 0)
            {
                polySeg.ApplyProfile(VerticalPolySeg);
            }
            return polySeg;
        }
    }
}

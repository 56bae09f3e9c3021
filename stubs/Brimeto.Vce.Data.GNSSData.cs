// Stand-in for the office program's GNSS data (Brimeto.Vce.Data.GNSSData). Not the real one.
using System.Collections.Generic;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Geometry;

namespace Brimeto.Vce.Data.GNSSData
{
    public enum GNSSOverlappingStatus
    {
        NotOverlapping = 0,
        Overlapping = 1,
    }

    public interface ITrajectoryElement
    {
        uint PointSerial { get; }

        Point3D Position { get; }

        SymmetricMatrix Covariance { get; }

        GPSTime Time { get; }
    }

    public class TrajectoryMarker : ITrajectoryElement
    {
        public TrajectoryMarker(uint pointSerial, Point3D position, SymmetricMatrix covariance, GPSTime time)
        {
            PointSerial = pointSerial;
            Position = position;
            Covariance = covariance;
            Time = time;
        }

        public uint PointSerial { get; }

        public Point3D Position { get; }

        public SymmetricMatrix Covariance { get; }

        public GPSTime Time { get; }
    }

    public class Trajectory
    {
        private readonly List<TrajectoryMarker> markers = new List<TrajectoryMarker>();

        public Trajectory(uint serialNumber, Point point1)
        {
            SerialNumber = serialNumber;
            Point1 = point1;
        }

        public uint SerialNumber { get; }

        public Point Point1 { get; }

        public GNSSOverlappingStatus Status { get; set; }

        public CoordQuality HorizontalQuality { get; set; }

        public CoordQuality VerticalQuality { get; set; }

        public void AddMarker(TrajectoryMarker offsetFromPoint1)
        {
            markers.Add(offsetFromPoint1);
        }

        public List<ITrajectoryElement> GetMarkersForPoints(ICoordinate anchor, out CoordQuality horizontalQuality, out CoordQuality verticalQuality)
        {
            horizontalQuality = HorizontalQuality;
            verticalQuality = VerticalQuality;
            Point3D origin = anchor.Position;
            List<ITrajectoryElement> positions = new List<ITrajectoryElement>();
            foreach (TrajectoryMarker marker in markers)
            {
                Point3D position = new Point3D(origin.X + marker.Position.X, origin.Y + marker.Position.Y, origin.Z + marker.Position.Z);
                positions.Add(new TrajectoryMarker(marker.PointSerial, position, marker.Covariance, marker.Time));
            }
            return positions;
        }
    }
}

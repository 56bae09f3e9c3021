using System;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Settings;
using Brimeto.Vce.Interfaces.ItemTypes;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Class for encapsulating a  level observation.
    /// </summary>
    public class RDWLevelling : RDWObservation
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new RDWLevelling
        /// </summary>
        /// <param name="genObs">An RDGenericObs (must be an RDLevelObservation</param>
        public RDWLevelling(RDGenericObs genObs) : base(genObs) { }
        #region Public Methods and Properties

        /// <summary>
        /// Relative height from one coordinate to another
        /// </summary>
        /// <returns></returns>
        public double HeightDifference
        {
            get { return ((RDLevelObservation)m_genObs).DeltaElevation; }
        }
        #endregion
        #endregion
    }

    #region Instant Style Observation Types
    /// <summary>
    /// Class for encapsulating an RDWLaser
    /// </summary>
    public class RDWLaser : RDWObservation
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new RDWLaser
        /// </summary>
        /// <param name="genObs">An RDGenericObs (must be an RDLaser</param>
        /// <param name="transformer">transformer to handle the privately-stored ground-vector</param>
        public RDWLaser(RDGenericObs genObs, ITransformer transformer) : base(genObs) 
        {
            m_transformer = transformer;
        }

        #endregion

        #region Public methods and properties
        private RDLaser LaserObservation
        {
            get { return (RDLaser)m_genObs; }
        }

        public double NormalSectionForwardAzimuth
        {
            get
            {
                if (LaserObservation.Status != RawDataStatus.CHECKED)
                    return double.NaN;
                double fwdAz = LaserObservation.Azimuth;
                if (!double.IsNaN(Declination))
                {
                    fwdAz += Declination;
                }
                if (m_transformer.IsSouthAzimuth)
                    fwdAz += Math.PI;
                return fwdAz;
            }
        }

        private double Declination
        {
            get { return LaserObservation.Declination; }
        }

        /// <summary>
        ///  Return slope distance.
        /// </summary>
        public double SlopeDistance
        {
            get
            {
                return (LaserObservation).SlopeDistance;
            }
        }

        public double VerticalAngle
        {
            get
            {
                return (LaserObservation).VerticalAngle;
            }
        }

        public double TargetHeight
        {
            get
            {
                double d = LaserObservation.TargetHeight;
                return d;
            }
        }

        public double InstrumentHeight
        {
            get
            {
                double d = ((RDLaserBase)LaserObservation.Station).InstrumentHeight;
                return d;
            }
        }
        #endregion
        #region Private member variables
        private readonly ITransformer m_transformer;
        #endregion
    }

    /// <summary>
    /// Class for encapsulating an RDWGroundVector
    /// </summary>
    public class RDWGroundVector : RDWObservation
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new RDWGroundVector
        /// </summary>
        /// <param name="genObs">An RDGenericObs (must be an RDGroundVector)</param>
        public RDWGroundVector(RDGenericObs genObs) : base(genObs) { }
        #endregion
        #region Public Methods and Properties

        private RDGroundVector GroundVectorObservation
        {
            get { return (RDGroundVector)m_genObs; }
        }

        /// <summary>
        /// Angle between the X axis of a grid and the vector from the origin to the destination. 
        /// </summary>
        public double GridAzimuth
        {
            get { return (GroundVectorObservation).Azimuth; }
        }

        /// <summary>
        /// Ground distance of the vector according to Scs900 naming conventions.
        /// </summary>
        public double GroundDistance
        {
            get { return (GroundVectorObservation).GroundDistance; }
        }

        /// <summary>
        /// Grid distance of the vector according to Scs900 naming conventions.
        /// </summary>
        public double GridDistance
        {
            get { return (GroundVectorObservation).GridDistance; }
        }

        /// <summary>
        /// Vertical distance of the vector according to Scs900 naming conventions.
        /// </summary>
        public double VerticalDistance
        {
            get { return (GroundVectorObservation).VerticalDistance; }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Class for encapsulating an Setups and Traverses
    /// </summary>
    public class RDWTSObservation : RDWObservation
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new RDWTSObservation
        /// </summary>
        /// <param name="genObs">An RDGenericObs (must be an RDTsObs</param>
        /// <param name="compSettings"></param>
        /// <param name="computationDefaultSettings"></param>
        public RDWTSObservation(RDGenericObs genObs, CompSettings compSettings, ComputationDefaultSettings computationDefaultSettings)
            : base(genObs, compSettings, computationDefaultSettings)
        {
            if (!(genObs is RDTSObservation))
                throw new ArgumentException("");
        }
        #endregion
        #region Public methods

        private RDTSObservation TSObservation
        {
            get { return (RDTSObservation)m_genObs; }
        }

        /// <summary>
        /// Return slope distance after having applied Instrument specific corrections (offset, etc.),
        /// and also doing environment corrections (Atmospheric PPM).
        /// </summary>
        public double SlopeDistance
        {
            get
            {
                double d = TSObservation.SlopeDistance;
                d = Brimeto.Vce.Data.RawData.Reductions.ApplyEDMOffsetCorrection(TSObservation, d);
                d = Brimeto.Vce.Data.RawData.Reductions.ApplyAtmosphericPPMCorrection(TSObservation, d);
                return d;
            }
        }

        /// <summary>
        /// Return standard error of the slope distance measured.
        /// </summary>
        public double StdErrorSlopeDistance
        {
            get { return TSObservation.DistStdDev; }
        }

        /// <summary>
        /// Height of the instrument
        /// </summary>
        public double InstrumentHeight
        {
            get { return ((InstrumentHeightStation)TSObservation.TSStation).InstrumentHeight; }
        }

        /// <summary>
        /// Height of the target
        /// </summary>
        public double TargetHeight
        {
            get { return ((TargetHeightObservation)TSObservation).TargetHeight; }
        }
        /// <summary>
        /// Return vertical angle (also known as altitude).
        /// </summary>
        public double VerticalAngle
        {
            get
            {
                double vtAngle = TSObservation.VtCircleReading;

                if (vtAngle < 0 || vtAngle > 2 * Math.PI)
                    throw new InvalidOperationException("Vertical angle from ScsRaw was outside 0 to 360 degrees");

                // Normalize to 0 at zenith

                if (vtAngle > Math.PI)
                    vtAngle = 2 * Math.PI - vtAngle;

                return vtAngle;
            }
        }

        /// <summary>
        /// Standard Deviation of the Vertical Angle
        /// </summary>
        public double StdErrorVerticalCircleReading
        {
            get { return TSObservation.VAngleStdDev; }
        }

        /// <summary>
        /// Horizontal circle reading
        /// </summary>
        public double HorizontalCircleReading
        {
            get
            {
                double hzCircleReading = TSObservation.HzCircleReading;

                // for BACK BEARING observation type add 180 degree
                if (TSObservation.ObservationType == RDTSObservationType.BACK_BEARING)
                    hzCircleReading = hzCircleReading + Math.PI;

                // throws when the parent setup cannot be retrieved
                RDTSOrientation orientation = Orientation;

                return Angle.WholeCircle(hzCircleReading);
            }
        }

        /// <summary>
        /// Standard error of the horizontal circle reading..
        /// </summary>
        public double StdErrorHorizontalCircleReading
        {
            get { return TSObservation.HzAngleStdDev; }
        }

        public RDTSOrientation Orientation
        {
            get
            {
                try
                {
                    return TSObservation.Orientation;
                }
                catch
                {
                    throw new ApplicationException("Unable to retrieve parent Setup RDTSObservation from the RDTsSTation");
                }
            }
        }

        public RDWTSObservation BackSightObservation
        {
            get
            {
                RDTSObservation backSightObs = TSObservation.Orientation.FindBackSightObservation(TSObservation);
                if (backSightObs != null)
                    return new RDWTSObservation(backSightObs, m_compSettings, m_computationDefaultSettings);
                else
                    return null;
            }
        }

        /// <summary>
        /// Coefficiant of refraction (symbol k)
        /// </summary>
        public double RefractionCoefficient
        {
            get { return ((RDImageStation)TSObservation.TSStation).RefractionCoefficient; }
        }

        public double InstrumentCenteringError
        {
            get { return TSObservation.TSStation.Instrument.CenteringError; }
        }

        public double TargetCenteringError
        {
            get { return TSObservation.TSStation.Instrument.TargetCenteringError; }
        }
        #endregion
    }
}

/*
 * Wraps raw survey observations in typed observation objects and reports progress for long
 * computations. RDWrapper.CreateObject picks a wrapper class from the raw data key. The photo and
 * mean turned angle wrappers check the raw type in their constructors and then read through to it
 * with casting properties. The mean turned angle wrapper corrects its slope distance and
 * range-checks its vertical reading. ProgressState adds up fractional percentages and sends
 * whole-number updates to an optional progress bar, and ProgressLoop spreads one share of that
 * progress over a number of steps.
 */
using System;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Settings;
using Brimeto.Vce.Interfaces.ProgressBar;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data;
using Brimeto.Vce.Geometry;

namespace Brimeto.SCS900.Data.VclData
{
	/// <summary>
	/// Photo observation class
	/// </summary>
	public class RDWPhotoObs : RDWObservation
	{
		public RDWPhotoObs( RDGenericObs genObs, CompSettings compSettings, ComputationDefaultSettings computationDefaultSettings )
			: base( genObs, compSettings, computationDefaultSettings )
		{
			// The base constructor has already run; a raw object of any other type then throws, so
			// the cast in PhotoData below has a matching type to work on.
			if ( !(genObs is RDPhotoObs) )
				throw new ArgumentException( "Invalid GenericObs type for classed RDPhotoObs" );
		}

		private RDPhotoObs PhotoData { get { return (RDPhotoObs)m_genObs; } }

		/// <summary>Instrument height for this camera station</summary>
		public double InstrumentHeight { get { return ( (RDImageStation)PhotoData.Station ).InstrumentHeight; } }
		/// <summary>Target height</summary>
		public double TargetHeight { get { return PhotoData.TargetHeight; } }
		/// <summary>The standard Error of the measured pixel positions</summary>
		public double PixelStdError { get { return PhotoData.PixelStdDev; } }
	}

	/// <summary>
	/// Mean Turned Angle Observation Class
	/// </summary>
	public class RDWMeanTurnedAngle : RDWObservation
	{
		/// <summary>
		/// Constructor for RDWMeanTurnedAngle, for generating VCL objects out of raw data
		/// </summary>
		public RDWMeanTurnedAngle ( RDGenericObs genObs, CompSettings compSettings, ComputationDefaultSettings computationDefaultSettings )
			: base( genObs, compSettings, computationDefaultSettings )
		{
			if ( !( genObs is RDMeanTurnedAngle ) )
				throw new System.ArgumentException( "Invalid GenericObs type for classed RDMeanTurnedAngle" );
		}

		public RDMeanTurnedAngle RawData { get { return (RDMeanTurnedAngle)m_genObs; } }

		/// <summary>Slope distance applying the EDM offset correction and Atm PPM correction</summary>
        public double SlopeDistance
        {
            get
            {
                double dist = RawData.SlopeDistance;
                // The corrections are applied in sequence to the raw slope distance: first the EDM
                // offset, then the atmospheric PPM correction on the offset-corrected value.
                dist = Reductions.ApplyEDMOffsetCorrection(RawData, dist);
                dist = Reductions.ApplyAtmosphericPPMCorrection(RawData, dist);
                return dist;
            }
        }
        /// <summary>Instrument height</summary>
        public double InstrumentHeight { get { return ((RDImageStation)RawData.TSStation).InstrumentHeight; } }
        /// <summary>Target height</summary>
        public double TargetHeight { get { return RawData.TargetHeight; } }
        /// <summary>Vertical angle</summary>
		public double VerticalAngle
		{
			get
			{
				double vaValue = RawData.VtCircleReading;
				// Only readings from 0 to π inclusive are returned. For example, 1.2 is returned,
				// 4.0 throws with a message, and -0.1 or 7.0 throw with no message.
				if ( vaValue > 2*Math.PI )
				{
					throw new System.InvalidOperationException();
				}
				if ( vaValue < 0 )
				{
					throw new System.InvalidOperationException();
				}
				if( vaValue > Math.PI )
				{
					throw new System.InvalidOperationException("Vertical circle reading out of possible range");
				}
				return ( vaValue );
			}
		}

		/// <summary>Horizontal circle reading</summary>
        public double HorizontalCircleReading
        {
            get
            {
                double hzValue = RawData.HorizontalAngle.HzAngle;
				return Brimeto.Geodetic.Math.Angle.WholeCircle(hzValue);
            }
        }
	}


	/// <summary>
	/// Used to generate VCL objects from raw data objects 
	/// </summary>
	public class RDWrapper
	{
        private readonly CompSettings _settings;
        private readonly ComputationDefaultSettings _computationDefaultSettings;
        private readonly Brimeto.Vce.Coordinates.CoordinateSystemDefinition.ITransformer _transformer;

		public RDWrapper ( CompSettings settings, ComputationDefaultSettings computationDefaultSettings, Brimeto.Vce.Coordinates.CoordinateSystemDefinition.ITransformer transformer )
		{
			_settings = settings;
			_computationDefaultSettings = computationDefaultSettings;
			_transformer = transformer;
		}

		/// <summary>
		/// Create the observation object given the key that describes which
		/// observation it is and the raw observation object.
		/// </summary>
		public RDWObservation CreateObject( RDGenericObs genObs )
		{
            // The transformer goes only to the RTK vector, azimuth and laser wrappers, and
            // levelling and ground vector get just the raw object. Any key not listed here returns
            // null, so callers must handle a null result.
            if (genObs.RawDataKey == RawDataKey.Observations.RTKVector)
            {
                return new RDWRTKVector(genObs, _transformer, _settings, _computationDefaultSettings);
			}
			else if ( genObs.RawDataKey == RawDataKey.Observations.TotalStation )
			{
				return new RDWTSObservation( genObs, _settings, _computationDefaultSettings );
			}
			else if ( genObs.RawDataKey == RawDataKey.Observations.Photogrammetry )
			{
				return new RDWPhotoObs( genObs, _settings, _computationDefaultSettings );
			}
			else if ( genObs.RawDataKey == RawDataKey.Observations.MeanTurnedAngle )
			{
				return new RDWMeanTurnedAngle( genObs, _settings, _computationDefaultSettings );
			}
			else if ( genObs.RawDataKey == RawDataKey.Observations.Azimuth )
			{
                return new RDWAzimuth(genObs, _transformer);
			}
			else if ( genObs.RawDataKey == RawDataKey.Observations.Laser )
			{
                return new RDWLaser(genObs, _transformer);
			}
			else if ( genObs.RawDataKey == RawDataKey.Observations.Leveling )
			{
				return new RDWLevelling( genObs );
			}
			else if ( genObs.RawDataKey == RawDataKey.Observations.GroundVector )
			{
				return new RDWGroundVector( genObs );
			}
			return null;
		}

		/// <summary>
		/// Returns true only when both are total station observations with the same orientation
		/// serial number and one is Face_1 and the other Face_2, in either order. The same face
		/// twice, a different orientation or any other key gives false.
		/// </summary>
		public static bool IsFace1Face2(RDGenericObs obs1, RDGenericObs obs2)
		{
			if (obs1.RawDataKey == RawDataKey.Observations.TotalStation && obs2.RawDataKey == RawDataKey.Observations.TotalStation)
			{
				if (((RDTSObservation)obs1).Orientation.SerialNumber == ((RDTSObservation)obs2).Orientation.SerialNumber)
				{
					RDTSObservationType obsType1 = ((RDTSObservation) obs1).ObservationType;
					RDTSObservationType obsType2 = ((RDTSObservation) obs2).ObservationType;

					if (obsType1 == RDTSObservationType.Face_1 && obsType2 == RDTSObservationType.Face_2)
						return true;
					if (obsType1 == RDTSObservationType.Face_2 && obsType2 == RDTSObservationType.Face_1)
						return true;
				}
			}
			return false;
		}
	}

    /// <summary>
    /// Tracks overall progress against an optional progress bar, and a null control makes every
    /// update a no-op.
    /// </summary>
    public class ProgressState : IDisposable
    {
        private IProgressBarControl _ctrl;
        /// <summary>
        /// _percent is the running fractional total, and _prevPercent is the last whole value sent
        /// to the control.
        /// </summary>
        private double _percent;
        private int _prevPercent;

        public ProgressState (IProgressBarControl ctrl)
        {
            _ctrl = ctrl;
            // Reports 0 at once, so a control that is already cancelled makes the constructor
            // throw.
            SetProgress(0);
        }

        private void SetProgress(int percentage)
        {
            if (_ctrl == null)
                return;
            // Cancellation reaches the caller as an exception from whichever call next sends an
            // update.
            if (_ctrl.Cancelled)
                throw new ProgressBarCancelledException();

            _ctrl.SetProgress(percentage);
        }

        public void Move(double percent)
        {
            _percent += percent;
            // Only a rise in the whole part is sent. For example, three Move(0.4) calls give
            // totals of 0.4, 0.8 and 1.2, and only the third sends 1. Negative moves never send
            // anything.
            if (_prevPercent < (int)_percent)
            {
                SetProgress((int)_percent);
                _prevPercent = (int)_percent;
            }
        }

        public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

        /// <summary>
        /// Sends 100 when a control is present and not cancelled, whatever total was reached.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_ctrl != null)
            {
                if (!_ctrl.Cancelled)
                    SetProgress(100);
            }
        }
        ~ProgressState()
        {
            Dispose(false);
        }
    }

    public class ProgressLoop : IDisposable
    {
        private ProgressState _state;
        private double _percentage;
        private double _dPercent;

        /// <summary>
        /// Steps of zero or less leave _dPercent at zero, as does a zero cyclePercentage. For
        /// example, a share of 30 over 4 steps adds 7.5 per Move.
        /// </summary>
        public ProgressLoop(ProgressState state, double cyclePercentage, int steps)
        {
            _state = state;
            _percentage = cyclePercentage;
            if (steps > 0)
                _dPercent = cyclePercentage / steps;
        }


        public void Move()
        {
            // With no per-step size, every Move adds the whole share again.
            if (_dPercent == 0)
                _state.Move(_percentage);
            else
                _state.Move(_dPercent);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The whole share is added here only when there is no per-step size, so a stepped loop
            // relies on its Move calls to cover the share.
            if (_dPercent == 0)
                _state.Move(_percentage);
        }
        ~ProgressLoop()
        {
            Dispose(false);
        }
    }
}

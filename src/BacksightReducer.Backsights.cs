/*
 * Derives station coordinates from total station backsights and reduces the observations of a
 * total station setup. DeriveBacksightPoints walks each setup at a station, its orientations and
 * their first backsight observations. For each usable backsight it repeats a bearing-and-distance
 * computation from the backsight point until the plan position settles, then records a
 * PointDerivedByBacksightBearing event. ReduceTotalStationObservations needs a setup result with
 * an orientation angle and a station with a horizontal position. It then either reduces each round
 * or orientation set once, or derives points one observation at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;

using Brimeto.SCS900.Data.VclData;

	internal partial class BacksightReducer
	{
		/// <summary>
		/// Derives a station from the backsight observations taken to it from total station setups.
		/// </summary>
		/// <param name="station"> The station point.</param>
		/// <returns> true if the station has a known horizontal position.</returns>
		private bool DeriveBacksightPoints( CoordinateComponent station )
		{
			// Only total station setups recorded at this station's point number are searched; with
			// none, nothing can be derived.
			ICollection setups = this.RawDataCache.GetStationsAt( RawDataKey.Stations.TSStation, station.PointNumber );
			if ( setups.Count == 0 )
				return false;

			foreach ( RDTotalStation setupPoint in setups )
			{
				foreach ( RDTSOrientation ori in setupPoint.Orientations )
				{   // Iterate each orientation in traverse setups
					foreach ( RDTSObservation observation in ori.FirstBackSightObservations )
					{
						if ( observation.Status == RawDataStatus.Unused )
							continue;

						// A backsight point that cannot be found, or a missing coordinate below,
						// ends the search in this orientation, not just for this observation.
						CoordinateComponent backsightPoint = FindPoint( this.RawDataCache.FindPoint( observation ).SerialNumber );
						if ( backsightPoint == null )
							break;

						// Setup point must at least have a horizontal coordinate
						ICoordinate setupCoord = null;
						// A backsight point without a known horizontal position falls back to the
						// adjuster's arbitrary-system coordinate, horizontal and vertical.
						if ( backsightPoint.IsHorizontalKnown )
							setupCoord = backsightPoint;
						else
							setupCoord = this.Adjuster.GetCoordinate( backsightPoint.PointNumber, CoordSystem.Arbitrary, CoordComponentType.Horizontal | CoordComponentType.Vertical );
						if ( setupCoord == null )
							break;

						// Use the mean turned angle when there is one, else the observation itself
						ITSObservation reducedObs = observation.MTA;
						if ( reducedObs == null )
							reducedObs = observation;
						if ( reducedObs == null )
							continue;

						SurveyCoordinate derivedPoint = new SurveyCoordinate( this.transformer.ITransformer );
						double oldNorthing = double.NaN;
						double horiz = double.NaN;
						BearingMean observationBearing = null;
						CoordComponentType componentType = 0;
						int count = 0;
						double oldEasting = double.NaN;
						double slope = double.NaN;

						// The derivation is repeated until the plan position moves by no more than
						// 0.001 between passes. A NaN distance or a missing bearing mean stops the
						// loop with whatever components were already set.
						while ( true )
						{
							oldNorthing = derivedPoint.Northing4;
							oldEasting = derivedPoint.Easting4;

							ComputeGridAndElevation( station, setupCoord, reducedObs, out horiz, out slope );
							if ( double.IsNaN( horiz ) )
								break;

							observationBearing = GetBearingMean( backsightPoint.PointNumber, station.PointNumber );
							if ( observationBearing == null )
								break;

							if ( setupCoord.HasComponent( CoordComponentType.Horizontal ) && !double.IsNaN( horiz ) && !double.IsNaN( observationBearing.MeanBearing ) )
							{
								Component coords = setupCoord.GetComponent( CoordComponentType.Horizontal );
								// The first component gains the sine of the mean bearing times the
								// distance, and the second gains the cosine. For a bearing of 0
								// and a distance of 100, only the second component changes,
								// growing by 100.
								if ( derivedPoint.SetHorizontal( coords[0] + Math.Sin( observationBearing.MeanBearing ) * horiz, coords[1] + Math.Cos( observationBearing.MeanBearing ) * horiz, CombineQuality( coords.CoordQuality, reducedObs.Quality ), 0.1f ) )
									componentType |= CoordComponentType.Horizontal;
							}

							if ( setupCoord.HasComponent( CoordComponentType.Vertical ) && !double.IsNaN( slope ) )
							{
								Component coords = setupCoord.GetComponent( CoordComponentType.Vertical );
								// The elevation is the backsight's elevation minus the computed
								// height difference: 50.0 minus 1.2 gives 48.8.
								if ( derivedPoint.SetElevation( coords[0] - slope, CombineQuality( coords.CoordQuality, reducedObs.Quality ), 0.1f ) )
									componentType |= CoordComponentType.Vertical;
							}

							count++;
							// A fifth pass without settling ends the whole method with false, so
							// later orientations and setups are not tried.
							if ( count == 5 )
								return false;

							// Convergence needs both previous values to be real numbers, so a NaN
							// previous value never ends the loop here.
							if ( double.IsNaN( oldNorthing ) == false && double.IsNaN( oldEasting ) == false &&
								 Math.Abs( oldNorthing - derivedPoint.Northing4 ) <= 0.001 && Math.Abs( oldEasting - derivedPoint.Easting4 ) <= 0.001 )
								break;
						}

						if ( componentType == 0 )
							continue;

						// Only the components the derived coordinate adds to the station go into
						// the event; if it adds none, this orientation is left.
						CoordComponentType coorType = station.ComputeComponentTypes( derivedPoint );
						if ( coorType == 0 )
							break;

						// The event carries the reduced observation with the mean bearing
						// converted to an azimuth, plus the distance and height difference used.
						// The break that follows means at most one event per orientation.
						AddEvent( new PointDerivedByBacksightBearing( station.PointNumber, derivedPoint.BuildCoordinate(), coorType, backsightPoint.PointNumber, new ReducedTSObservation( ( RDGenericObs )reducedObs, reductions.ConvertBearingToAzimuth( observationBearing.MeanBearing ), horiz, slope ), observationBearing, IsPreFinalStage ) );
						break;
					}

					// Once the station has a horizontal position, the remaining orientations of
					// this setup are skipped, though later setups are still visited.
					if ( station.IsHorizontalKnown )
						break;
				}
			}
			return station.IsHorizontalKnown;
		}

		/// <summary>
		/// Each of these three checks is true only when the cache holds observations of its type at
		/// the station and the station also has a known horizontal position.
		/// </summary>
		private bool HasLaserObservations( CoordinateComponent station )
		{
			if ( this.RawDataCache.HasObs( RawDataKey.Observations.Laser, station.PointNumber ) == false )
				return false;
			return station.IsHorizontalKnown;
		}

		private bool HasGroundVectorObservations( CoordinateComponent station )
		{
			if ( this.RawDataCache.HasObs( RawDataKey.Observations.GroundVector, station.PointNumber ) == false )
				return false;
			return station.IsHorizontalKnown;
		}

		internal bool HasRtkVectorObservations( CoordinateComponent station )
		{
			if ( this.RawDataCache.HasObs( RawDataKey.Observations.RTKVector, station.PointNumber ) == false )
				return false;
			return station.IsHorizontalKnown;
		}

		/// <summary>
		/// Reduces the observations registered at a specified TS
		/// </summary>
		/// <param name="setup"> The total station setup.</param>
		/// <returns> false if the setup has no orientation or an observation set could not be reduced.</returns>
		internal bool ReduceTotalStationObservations( RDTotalStation setup )
		{
			double scale = double.NaN;
			double orientationAngle = double.NaN;
			uint setupGid;
			CoordinateComponent station;
			ICoordinate tsCoordinate;

			TotalStationSetupResult setupResult = GetTotalStationSetup( setup.StationSetup.SerialNumber );
			if ( setupResult != null )
			{
				scale = setupResult.HorizontalScaleFactor( setup.StationSetup );
				orientationAngle = setupResult.OrientationAngle;
			}

			// Without a setup result, or when its orientation angle is NaN, the setup is not
			// reduced.
			if ( double.IsNaN( orientationAngle ) )
				return false;

			double collimation = ComputeMeanCollimationError( setup );

			setupGid = this.rawDataCache.FindPoint( setup ).SerialNumber;
			station = FindPoint( setupGid );
			// A station without a horizontal position may take the adjuster's arbitrary-system
			// coordinate. A null coordinate rejects the setup, and elevation is copied only when
			// the station has none.
			if ( station.IsHorizontalKnown == false )
			{
				if ( this.Adjuster.IsPositionEmpty( setupGid, CoordSystem.Arbitrary ) )
				{
					tsCoordinate = this.Adjuster.GetCoordinate( setupGid, CoordSystem.Arbitrary, CoordComponentType.Horizontal | CoordComponentType.Vertical );
					if ( tsCoordinate == null )
						return false;

					if ( tsCoordinate.HasHorizontal )
					{
						Component coords = tsCoordinate.GetComponent( CoordComponentType.Horizontal );
						station.ValidateHorizontalAndNotify( coords[0], coords[1], coords.CoordQuality, coords.MaxStdDev );
					}

					if ( tsCoordinate.HasElevation && station.HasElevation == false )
					{
						Component coords = tsCoordinate.GetComponent( CoordComponentType.Vertical );
						station.ValidateElevationAndNotify( coords[0], coords.CoordQuality, coords.StdDev[0] );
					}
				}

				// If no horizontal position could be set, an exception is thrown instead of
				// returning false.
				if ( station.HasHorizontal == false )
					throw new Exception( "RawDataPointCalculator.DeriveShot(setup) - Total station setup result not found for station setup." );
			}

			// Here reduction goes by whole sets. Each round, or the orientation when an
			// observation has no round, is reduced once, tracked by serial number in one list
			// shared by rounds and orientations.
			if ( HasInvalidSetup( setup ) )
			{
				List<uint> serials = new List<uint>();
				List<uint> observationsThatMeasurements = new List<uint>();

				foreach ( RDGenericObs observation in setup.ObservationsSorted )
				{
					if ( observation is RDTSObservation )
					{
						RDTSObservation tsObs = observation as RDTSObservation;
						if ( tsObs.Round != null )
						{
							RDTSRounds round = tsObs.Round.Rounds;
							if ( serials.Contains( round.SerialNumber ) )
								continue;
							serials.Add( round.SerialNumber );
							// The orientation angle is passed by reference, so a set reduced
							// earlier can change the angle used for later sets. Any failed set
							// ends the method with false.
							if ( !ReduceObservations( round.Observations, station, setupResult, collimation, scale, observationsThatMeasurements, ref orientationAngle ) )
								return false;
						}
						else
						{
							RDTSOrientation orientation = tsObs.Orientation;
							if ( serials.Contains( orientation.SerialNumber ) )
								continue;
							serials.Add( orientation.SerialNumber );
							if ( !ReduceObservations( orientation.Observations, station, setupResult, collimation, scale, observationsThatMeasurements, ref orientationAngle ) )
								return false;
						}
					}
					else if ( observation is RDMeanTurnedAngle )
					{
						RDMeanTurnedAngle ts = observation as RDMeanTurnedAngle;
						RDTSRounds round = ts.Rounds;
						if ( round != null )
						{
							if ( serials.Contains( round.SerialNumber ) )
								continue;
							serials.Add( round.SerialNumber );
							if ( !ReduceObservations( round.Observations, station, setupResult, collimation, scale, observationsThatMeasurements, ref orientationAngle ) )
								return false;
						}
						else
						{
							RDTSOrientation orientation = ts.Orientation;
							if ( serials.Contains( orientation.SerialNumber ) == false )
							{
								serials.Add( orientation.SerialNumber );
								if ( !ReduceObservations( orientation.Observations, station, setupResult, collimation, scale, observationsThatMeasurements, ref orientationAngle ) )
									return false;
							}
						}
					}
				}
			}
			else
			{
				// Otherwise observations are handled one at a time, skipping any that lack a TS
				// observation interface or are marked unused.
				foreach ( RDGenericObs generic in setup.ObservationsSorted )
				{
					ITSObservation observation = generic as ITSObservation;
					if ( observation != null && observation.Status != RawDataStatus.Unused )
					{
						// In resection and ISB check setups, a backsight to a station that already
						// has a vertical component derives no point.
						if ( setup.SetupType == SetupType.Resection || setup.SetupType == SetupType.ISBCheck )
						{
							if ( observation.IsBackSight )
							{
								CoordinateComponent backStation = FindPoint( rawDataCache.FindPoint( generic ).SerialNumber );
								if ( backStation.HasVertical )
									continue;
							}
						}
						if ( generic is RDTSObservation &&
							 ( ( RDTSObservation )generic ).MTA != null )  // For MTA remote, this is lateral or longitudinal offset, where we depend on the TS measurement
						{
						}
						else
							TryDerivePointFromStation( station, observation, orientationAngle, scale, collimation );
					}
				}
			}

			return true;
		}
	}

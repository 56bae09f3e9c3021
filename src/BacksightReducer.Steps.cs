/*
 * Turns field measurements into point coordinates: GNSS trajectory markers become derived points
 * and total station traverses are adjusted into stored coordinates. Both steps write through
 * FindPoint, RegisterUpdatedPoint, PointStore and AddEvent, so their results and any failures end
 * up in the reducer's shared event list. AdjustTraverses keeps repeating passes until a pass
 * computes nothing new, and after storing a traverse it may call ReduceTotalStationObservations on
 * its end stations. Run is the entry point: it calls RunComputationSteps, which runs the later
 * steps under one progress bar, and then processes mean results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.GNSSData;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.SCS900.Data.VclData;

	internal partial class BacksightReducer
	{
		/// <summary>
		/// Derives a 3D position for each marker point of every trajectory that is not marked
		/// Overlapping, anchored on the trajectory's first point. A PointDerivedFromTrajectory
		/// event is added for each new derivation, whether or not it changed any coordinate.
		/// </summary>
		private void DeriveTrajectoryPoints()
		{
			ICoordinate coordinate;
			CoordComponentType changedComponents;
			CoordComponentType availableComponents;
			CoordQuality ellipsHeightQuality;
			CoordQuality horizontalQuality;
			CoordQuality verticalQuality;
			// Overlapping trajectories are skipped, so none of their markers produce points here.
			foreach (Trajectory trajectory in from t in this.ActiveProject.GetMemberContainer(MandatoryContainers.Trajectories).OfType<Trajectory>()
				where t.Status != GNSSOverlappingStatus.Overlapping
				select t)
			{
				Point point = trajectory.Point1;
				// The anchor must already be a known 3D point; otherwise the whole trajectory is
				// skipped and no marker points are created.
				CoordinateComponent anchor = this.FindPoint(point.SerialNumber);
				if (anchor == null || !anchor.Is3D)
				{
					continue;
				}
				ICoordinate anchorCoordinate = anchor.LlhCoordinate;
				if (anchorCoordinate != null && anchorCoordinate.Is3D)
				{
					// Markers are placed relative to the anchor's LLH coordinate, and the same
					// horizontal and vertical qualities are given to every marker of this
					// trajectory.
					List<ITrajectoryElement> markersForPoints = trajectory.GetMarkersForPoints(anchorCoordinate, out horizontalQuality, out verticalQuality);
					using (List<ITrajectoryElement>.Enumerator enumerator2 = markersForPoints.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							ITrajectoryElement marker = enumerator2.Current;
							// A marker whose point does not exist yet gets a new component with
							// the engine's default label, registered before any coordinate is set.
							CoordinateComponent target = this.FindPoint(marker.PointSerial);
							if (target == null)
							{
								target = new CoordinateComponent(marker.PointSerial, this.compEngine.GetDefaultLabel(marker.PointSerial), this.Transformer.ITransformer, this.PointStore);
								this.RegisterUpdatedPoint(target);
							}
							bool alreadyDerived = false;
							List<PointDerivationEvent> derivations;
							// A point already derived from this same anchor is not derived again,
							// so a repeated call adds no duplicate events. A derivation from a
							// different anchor does not block a new one.
							if (this.DerivationEventsByPoint.TryGetValue(marker.PointSerial, out derivations))
							{
								foreach (PointDerivationEvent derivationEvent in from ev in derivations
									where ev is PointDerivedFromTrajectory
									select ev)
								{
									PointDerivedFromTrajectory trajectoryEvent = (PointDerivedFromTrajectory)derivationEvent;
									if (trajectoryEvent.ComputedFrom == point.SerialNumber)
									{
										alreadyDerived = true;
										break;
									}
								}
							}
							if (!alreadyDerived)
							{
								Point3D position = marker.Position;
								// Markers without a full 3D position are passed over without an
								// event.
								if (position.Is3D)
								{
									ResultCoordinate resultCoordinate = new ResultCoordinate(CoordSystem.Local, marker.Position.Y, marker.Position.X, horizontalQuality, EnabledStatus.Enabled, marker.Position.Z, verticalQuality, EnabledStatus.Enabled, CoordComponentType.Elevation);
									// The local position, passed with Y before X, is transformed
									// to LLHLocal only to learn whether an ellipsoid height can be
									// found for the marker.
									coordinate = this.Transformer.ITransformer.Transform(resultCoordinate, CoordType.LLHLocal);
									changedComponents = 0;
									availableComponents = CoordComponentType.Horizontal | CoordComponentType.Elevation;
									if (coordinate.HasEllipsHeight)
									{
										Component component = coordinate.GetComponent(CoordComponentType.EllipsHeight);
										availableComponents |= CoordComponentType.EllipsHeight;
										ellipsHeightQuality = CoordQuality.Computed;
										// The ellipsoid height quality follows the vertical
										// quality: RtkFixed gives RtkFixedDerived, RtkFloat gives
										// RtkFloatDerived, and anything else gives Computed.
										if (verticalQuality == CoordQuality.RtkFixed)
										{
											ellipsHeightQuality = CoordQuality.RtkFixedDerived;
										}
										if (verticalQuality == CoordQuality.RtkFloat)
										{
											ellipsHeightQuality = CoordQuality.RtkFloatDerived;
										}
										if (target.SetEllipsHeight(component[0], ellipsHeightQuality))
										{
											changedComponents |= CoordComponentType.EllipsHeight;
										}
										// The coordinate is rebuilt with the ellipsoid height, so
										// an unchanged point's event still carries all three
										// components.
										resultCoordinate = new ResultCoordinate(CoordSystem.Local, position.Y, position.X, horizontalQuality, EnabledStatus.Enabled, position.Z, verticalQuality, EnabledStatus.Enabled, component[0], ellipsHeightQuality, EnabledStatus.Enabled);
									}
									// Each setter returns whether it changed the stored value, and
									// changedComponents collects only the components that did
									// change.
									if (target.SetHorizontal(position.Y, position.X, horizontalQuality))
									{
										changedComponents |= CoordComponentType.Horizontal;
									}
									if (target.SetElevation(position.Z, verticalQuality))
									{
										changedComponents |= CoordComponentType.Elevation;
									}
									// If anything changed, the event holds the point's rebuilt
									// coordinate and only the changed components, flagged true.
									// Otherwise it holds the marker's own coordinate with all
									// available components, flagged false.
									if (changedComponents != 0)
									{
										this.AddEvent(new PointDerivedFromTrajectory(target.PointNumber, target.BuildCoordinate(), marker.Covariance, marker.Time, changedComponents, anchor.PointNumber, trajectory.SerialNumber, true));
									}
									else
									{
										this.AddEvent(new PointDerivedFromTrajectory(target.PointNumber, resultCoordinate, marker.Covariance, marker.Time, availableComponents, anchor.PointNumber, trajectory.SerialNumber, false));
									}
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Adjusts each traverse that is not yet computed and not NotInCalc, and reports closure
		/// and recompute failures as events. Returns true once any adjusted coordinate has been
		/// stored.
		/// </summary>
		private bool AdjustTraverses()
		{
			bool result = false;
			bool changed;
			// Passes repeat while any traverse was computed, because a new result can let an
			// earlier traverse in the container succeed on the next pass. The loop ends when a
			// pass computes nothing, since a computed traverse is never retried.
			do
			{
				changed = false;
				foreach (Traverse traverse in this.TraverseContainer)
				{
					if (!traverse.Computed && traverse.Status != OccupationState.NotInCalc)
					{
						TraverseAdjustmentCalculator traverseAdjustmentCalculator = new TraverseAdjustmentCalculator(this, traverse);
						traverseAdjustmentCalculator.UseWeightedAverage = this.CompSettings.TraverseUseWeightedAverage;
						if (traverseAdjustmentCalculator.Process())
						{
							traverse.Computed = (changed = true);
							// When AdjustmentMode is None, adjusted positions are stored and
							// results recorded. In any other mode they are only compared with the
							// TravAdjusted coordinates already stored.
							bool coordinates = traverse.AdjustmentMode == TraverseAdjustmentMode.None;
							double hzCompareTolerance = this.CompSettings.TraverseStaticCompareHzTolerance;
							double vtCompareTolerance = this.CompSettings.TraverseStaticCompareVtTolerance;
							// The angular tolerance grows with the traverse: 0.002 per station
							// over 5 stations allows 0.01, so a raw misclosure of 0.012 is
							// reported.
							double angleTolerance = this.CompSettings.TraverseMaxAngleMisclosePerStation * traverse.Stations.Count;
							double horizontalPrecision;
							double elevationPrecision;
							// NaN means a check passed, so only failing values reach
							// TraverseClosureFailure.
							double angularMisclosure = horizontalPrecision = (elevationPrecision = double.NaN);
							double minHorizontalPrecision = this.CompSettings.TraverseMinHzAccuracy;
							double minElevationPrecision = this.CompSettings.TraverseMinVtAccuracy;
							if (Math.Abs(traverseAdjustmentCalculator.RawAngleMisclosure) > angleTolerance)
							{
								angularMisclosure = traverseAdjustmentCalculator.RawAngleMisclosure;
							}
							// A precision below its configured minimum is reported as failing.
							if (traverseAdjustmentCalculator.MidHorizontalPrecision < minHorizontalPrecision)
							{
								horizontalPrecision = traverseAdjustmentCalculator.MidHorizontalPrecision;
							}
							if (traverseAdjustmentCalculator.MidElevationPrecision < minElevationPrecision)
							{
								elevationPrecision = traverseAdjustmentCalculator.MidElevationPrecision;
							}
							if (!double.IsNaN(angularMisclosure) || !double.IsNaN(horizontalPrecision) || !double.IsNaN(elevationPrecision))
							{
								TraverseClosureFailure traverseClosureFailure = new TraverseClosureFailure(traverse, angularMisclosure, elevationPrecision, double.NaN, horizontalPrecision, this.Units);
								this.AddEvent(traverseClosureFailure);
							}
							Point point = null;
							Vector3D largestShift = Vector3D.Zero;
							double longitudinalMisclosure;
							double transversalMisclosure;
							int storedCount = 0;
							// The array is sized for every adjusted point, but it is filled only
							// when positions are stored.
							uint[] adjustedSerials = new uint[traverseAdjustmentCalculator.AdjustedPointPositions.Count];
							foreach (KeyValuePair<Point, Brimeto.SCS900.Framework.Data.Tuple<RDTotalStation, ICoordinate>> adjustedPoint in traverseAdjustmentCalculator.AdjustedPointPositions)
							{
								if (coordinates)
								{
									// A stored adjusted station is taken out of
									// RemovedPointSerials so later steps treat it as present
									// again.
									this.RemovedPointSerials.Remove(adjustedPoint.Value.Item1.SerialNumber);
									Point3D adjustedPosition = adjustedPoint.Value.Item2.Position;
									TravAdjusted travAdjusted = new TravAdjusted(adjustedPosition.X, adjustedPosition.Y, traverseAdjustmentCalculator.HorizontalQuality, adjustedPosition.Z, traverseAdjustmentCalculator.ElevationQuality);
									TravAdjustedCoord.AddTravAdjustedCoord(this.compEngine.Project, adjustedPoint.Key, travAdjusted, traverse.SerialNumber);
									this.PointStore.AddCoordinate2(adjustedPoint.Key.SerialNumber, travAdjusted, this.transformer.ITransformer);
									result = true;
									adjustedSerials[storedCount++] = adjustedPoint.Key.SerialNumber;
								}
							}
							if (!coordinates)
							{
								foreach (KeyValuePair<Point, Brimeto.SCS900.Framework.Data.Tuple<RDTotalStation, ICoordinate>> adjustedPoint in traverseAdjustmentCalculator.AdjustedPointPositions)
								{
									Point3D position = adjustedPoint.Value.Item2.Position;
									foreach (ICoordinate coordinate in adjustedPoint.Key.Coordinates)
									{
										if (coordinate is TravAdjusted)
										{
											Point3D storedPosition = coordinate.Position;
											double storedX = storedPosition.X;
											// The stored position's X and Y are swapped before
											// subtracting, so it lines up with the adjusted
											// position.
											storedPosition.X = storedPosition.Y;
											storedPosition.Y = storedX;
											Vector3D shift = position - storedPosition;
											double horizontalShift = Math.Sqrt(shift.X * shift.X + shift.Y * shift.Y);
											// A shift counts only when it is past the horizontal
											// or vertical tolerance. Among those, a later point
											// replaces the current one if its horizontal shift or
											// its absolute height shift is larger.
											if (((!double.IsNaN(horizontalShift) && horizontalShift > hzCompareTolerance) || (!double.IsNaN(shift.Z) && Math.Abs(shift.Z) > vtCompareTolerance)) && (point == null || horizontalShift > largestShift.Length2D || Math.Abs(shift.Z) > Math.Abs(largestShift.Z)))
											{
												point = adjustedPoint.Key;
												largestShift = shift;
											}
										}
									}
								}
							}
							if (coordinates)
							{
								TraverseResult residuals = new TraverseResult();
								residuals.RawAngularMisclosure = traverseAdjustmentCalculator.RawAngleMisclosure;
								residuals.AngularMisclosure = traverseAdjustmentCalculator.MidAngleMisclosure;
								residuals.RawDistanceMisclosure = traverseAdjustmentCalculator.RawHorizontalMisclosure;
								residuals.DistanceMisclosure = traverseAdjustmentCalculator.MidHorizontalMisclosure;
								residuals.RawEastingMisclosure = traverseAdjustmentCalculator.RawEastingMisclosure;
								residuals.EastingMisclosure = traverseAdjustmentCalculator.MidEastingMisclosure;
								residuals.RawNorthingMisclosure = traverseAdjustmentCalculator.RawNorthingMisclosure;
								residuals.NorthingMisclosure = traverseAdjustmentCalculator.MidNorthingMisclosure;
								residuals.RawPrecision = traverseAdjustmentCalculator.RawHorizontalPrecision;
								residuals.TraverseLength = traverseAdjustmentCalculator.RawHorizontalDistance;
								residuals.HorizontalPrecision = traverseAdjustmentCalculator.MidHorizontalPrecision;
								residuals.ElevationMisclosure = traverseAdjustmentCalculator.MidElevationMisclosure;
								residuals.ElevationPrecision = traverseAdjustmentCalculator.MidElevationPrecision;
								traverseAdjustmentCalculator.RotateMisclosure(traverseAdjustmentCalculator.RawEastingMisclosure, traverseAdjustmentCalculator.RawNorthingMisclosure, out longitudinalMisclosure, out transversalMisclosure);
								residuals.RawLongitudinalMisclosure = longitudinalMisclosure;
								residuals.RawTransversalMisclosure = transversalMisclosure;
								traverseAdjustmentCalculator.RotateMisclosure(traverseAdjustmentCalculator.MidEastingMisclosure, traverseAdjustmentCalculator.MidNorthingMisclosure, out longitudinalMisclosure, out transversalMisclosure);
								residuals.LongitudinalMisclosure = longitudinalMisclosure;
								residuals.TransversalMisclosure = transversalMisclosure;
								residuals.FinalEastingMisclosure = traverseAdjustmentCalculator.FinalEastingMisclosure;
								residuals.FinalNorthingMisclosure = traverseAdjustmentCalculator.FinalNorthingMisclosure;
								residuals.FinalElevationMisclosure = traverseAdjustmentCalculator.FinalElevationMisclosure;
								residuals.BacksightAzimuthUsed = traverseAdjustmentCalculator.BacksightAzimuthUsed;
								residuals.ForesightAzimuthUsed = traverseAdjustmentCalculator.ForesightAzimuthUsed;
								residuals.AdjustmentType = traverse.AdjustmentType;
								residuals.AdjustmentMode = traverse.AdjustmentMode;
								residuals.FirstOrientation = traverse.FirstOrientationSource;
								residuals.LastOrientation = traverse.LastOrientationSource;
								residuals.AngularDistribution = traverse.AngularDistribution;
								residuals.ElevationDistribution = traverse.ElevationDistribution;
								residuals.AdjustedPoints = adjustedSerials;
								residuals.IsLatest = true;
								residuals.IsOfficeComputed = true;
								// The adjustment time is recorded in UTC.
								residuals.AdjustmentDateUTC = DateTime.Now.ToUniversalTime();
								residuals.StationResults = traverseAdjustmentCalculator.TraverseStationResults;
								residuals.FixedPointResults = traverseAdjustmentCalculator.FixedPointResults;
								traverse.SetAdjustmentResult(residuals);
								// The first station's observations are reduced only if no other
								// entry for its serial is still pending.
								this.PendingStationSerials.Remove(traverse.FirstStation.SerialNumber);
								if (!this.PendingStationSerials.Contains(traverse.FirstStation.SerialNumber))
								{
									this.ReduceTotalStationObservations(traverse.FirstStation);
								}
								// The last station is released the same way, unless it backsights
								// the previous station.
								if (!traverse.LastStationBacksightsPreviousStation)
								{
									this.PendingStationSerials.Remove(traverse.LastStation.SerialNumber);
									if (!this.PendingStationSerials.Contains(traverse.LastStation.SerialNumber))
									{
										this.ReduceTotalStationObservations(traverse.LastStation);
									}
								}
							}
							// Only the point with the largest shift is named in the recompute
							// event, together with that shift.
							if (point != null)
							{
								TraverseNeedsRecomputeFailure traverseNeedsRecomputeFailure = new TraverseNeedsRecomputeFailure(traverse, point, largestShift, this.Units);
								this.AddEvent(traverseNeedsRecomputeFailure);
							}
						}
					}
				}
			}
			while (changed);
			return result;
		}
		
		/// <summary>
		/// The steps that follow the stage loop: means of derived points, points of the project,
		/// sideshots (whose means are weighed against the project's coordinates), tolerance checks,
		/// quality flags and the derivation texts.
		/// </summary>
		private void RunComputationSteps(Project project)
		{
			// The four weighted steps pass 25.0 each, adding up to 100 on one progress bar, and
			// the bar is released when the block ends.
			using (ProgressState state = new ProgressState(this.compEngine.ProgressBarControl))
			{
				this.ComputeDerivedPoints();
				this.DeriveProjectPoints(state, 25.0, project);
				this.CalculateSideshots(this.DefaultSettings.SideshotCalculationMethod);
				this.DeriveFromProjectCoordinates(state, 25.0, project);
				this.RecomputeWithProgress(state, 25.0);
				this.FlagLowQualityPoints(state, 25.0, project);
				this.ProcessPendingEvents();
			}
		}

		/// <summary>
		/// Mean results are processed after RunComputationSteps returns, outside its progress
		/// state.
		/// </summary>
		internal void Run(Project project)
		{
			this.RunComputationSteps(project);
			this.ProcessMeanResults();
		}
	}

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
		/// Places points recorded along each non-overlapping trajectory, anchored on the
		/// trajectory's first point; trajectories whose anchor is missing or not 3D are skipped.
		/// </summary>
		private void DeriveTrajectoryPoints()
		{
			ICoordinate coordinate;
			CoordComponentType coordComponentType;
			CoordComponentType coordComponentType2;
			CoordQuality coordQuality;
			CoordQuality horizontalQuality;
			CoordQuality verticalQuality;
			foreach (Trajectory trajectory in from t in this.ActiveProject.GetMemberContainer(MandatoryContainers.Trajectories).OfType<Trajectory>()
				where t.Status != GNSSOverlappingStatus.Overlapping
				select t)
			{
				Point point = trajectory.Point1;
				CoordinateComponent tb = this.FindPoint(point.SerialNumber);
				if (tb == null || !tb.Is3D)
				{
					continue;
				}
				ICoordinate coordinate2 = tb.LlhCoordinate;
				if (coordinate2 != null && coordinate2.Is3D)
				{
					List<ITrajectoryElement> markersForPoints = trajectory.GetMarkersForPoints(coordinate2, out horizontalQuality, out verticalQuality);
					using (List<ITrajectoryElement>.Enumerator enumerator2 = markersForPoints.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							ITrajectoryElement b = enumerator2.Current;
							// A point seen along the trajectory but not yet known is created with
							// a default label and registered as updated, so later steps see it.
							CoordinateComponent tb3 = this.FindPoint(b.PointSerial);
							if (tb3 == null)
							{
								tb3 = new CoordinateComponent(b.PointSerial, this.compEngine.GetDefaultLabel(b.PointSerial), this.Transformer.ITransformer, this.PointStore);
								this.RegisterUpdatedPoint(tb3);
							}
							bool flag = false;
							List<PointDerivationEvent> list;
							// A point already derived from this same anchor point is skipped, so
							// re-running the step does not log a duplicate derivation.
							if (this.DerivationEventsByPoint.TryGetValue(b.PointSerial, out list))
							{
								foreach (PointDerivationEvent obj in from ev in list
									where ev is PointDerivedFromTrajectory
									select ev)
								{
									PointDerivedFromTrajectory pointDerivedFromTrajectory2 = (PointDerivedFromTrajectory)obj;
									if (pointDerivedFromTrajectory2.ComputedFrom == point.SerialNumber)
									{
										flag = true;
										break;
									}
								}
							}
							if (!flag)
							{
								Point3D position = b.Position;
								if (position.Is3D)
								{
									// Easting and northing are passed as Y then X, the order
									// ResultCoordinate expects here; the same swap is used for
									// SetHorizontal below.
									ResultCoordinate resultCoordinate = new ResultCoordinate(CoordSystem.Local, b.Position.Y, b.Position.X, horizontalQuality, EnabledStatus.Enabled, b.Position.Z, verticalQuality, EnabledStatus.Enabled, CoordComponentType.Elevation);
									coordinate = this.Transformer.ITransformer.Transform(resultCoordinate, CoordType.LLHLocal);
									coordComponentType = 0;
									coordComponentType2 = CoordComponentType.Horizontal | CoordComponentType.Elevation;
									if (coordinate.HasEllipsHeight)
									{
										Component component = coordinate.GetComponent(CoordComponentType.EllipsHeight);
										coordComponentType2 |= CoordComponentType.EllipsHeight;
										// The derived ellipsoid height keeps RTK fixed or float
										// status as a "derived" quality; any other vertical
										// quality becomes Computed.
										coordQuality = CoordQuality.Computed;
										if (verticalQuality == CoordQuality.RtkFixed)
										{
											coordQuality = CoordQuality.RtkFixedDerived;
										}
										if (verticalQuality == CoordQuality.RtkFloat)
										{
											coordQuality = CoordQuality.RtkFloatDerived;
										}
										if (tb3.SetEllipsHeight(component[0], coordQuality))
										{
											coordComponentType |= CoordComponentType.EllipsHeight;
										}
										// Rebuilt with the ellipsoid height so the fallback event
										// below carries all three components.
										resultCoordinate = new ResultCoordinate(CoordSystem.Local, position.Y, position.X, horizontalQuality, EnabledStatus.Enabled, position.Z, verticalQuality, EnabledStatus.Enabled, component[0], coordQuality, EnabledStatus.Enabled);
									}
									if (tb3.SetHorizontal(position.Y, position.X, horizontalQuality))
									{
										coordComponentType |= CoordComponentType.Horizontal;
									}
									if (tb3.SetElevation(position.Z, verticalQuality))
									{
										coordComponentType |= CoordComponentType.Elevation;
									}
									// If any component was actually changed, the event records the
									// point's stored coordinate and which components changed;
									// otherwise it records the trajectory's own coordinate with
									// every available component, flagged as not applied.
									if (coordComponentType != 0)
									{
										this.AddEvent(new PointDerivedFromTrajectory(tb3.PointNumber, tb3.BuildCoordinate(), b.Covariance, b.Time, coordComponentType, tb.PointNumber, trajectory.SerialNumber, true));
									}
									else
									{
										this.AddEvent(new PointDerivedFromTrajectory(tb3.PointNumber, resultCoordinate, b.Covariance, b.Time, coordComponentType2, tb.PointNumber, trajectory.SerialNumber, false));
									}
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Repeats full passes until a pass adjusts nothing, because adjusting one traverse can
		/// supply the fixed points another traverse needs. Returns true only when adjusted
		/// coordinates were stored.
		/// </summary>
		private bool AdjustTraverses()
		{
			bool result = false;
			bool changed;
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
							// Marked computed before the checks below so it is never reprocessed
							// and the loop ends once nothing new succeeds.
							traverse.Computed = (changed = true);
							// AdjustmentMode None means the adjusted positions are stored as
							// coordinates; any other mode only compares them with earlier stored
							// adjustments.
							bool coordinates = traverse.AdjustmentMode == TraverseAdjustmentMode.None;
							double num10 = this.CompSettings.TraverseStaticCompareHzTolerance;
							double num9 = this.CompSettings.TraverseStaticCompareVtTolerance;
							// The angular tolerance grows with the number of stations, e.g. 10 per
							// station over 6 stations allows 60.
							double num = this.CompSettings.TraverseMaxAngleMisclosePerStation * traverse.Stations.Count;
							double num2;
							double num3;
							// NaN marks "within tolerance"; only values that break a limit are
							// reported in the closure failure.
							double num4 = num2 = (num3 = double.NaN);
							double num5 = this.CompSettings.TraverseMinHzAccuracy;
							double num6 = this.CompSettings.TraverseMinVtAccuracy;
							if (Math.Abs(traverseAdjustmentCalculator.RawAngleMisclosure) > num)
							{
								num4 = traverseAdjustmentCalculator.RawAngleMisclosure;
							}
							// Precision is a ratio where smaller is worse, so a value below the
							// minimum fails.
							if (traverseAdjustmentCalculator.MidHorizontalPrecision < num5)
							{
								num2 = traverseAdjustmentCalculator.MidHorizontalPrecision;
							}
							if (traverseAdjustmentCalculator.MidElevationPrecision < num6)
							{
								num3 = traverseAdjustmentCalculator.MidElevationPrecision;
							}
							if (!double.IsNaN(num4) || !double.IsNaN(num2) || !double.IsNaN(num3))
							{
								TraverseClosureFailure traverseClosureFailure = new TraverseClosureFailure(traverse, num4, num3, double.NaN, num2, this.Units);
								this.AddEvent(traverseClosureFailure);
							}
							Point point = null;
							Vector3D vector3D = Vector3D.Zero;
							double num7;
							double num8;
							int num11 = 0;
							uint[] array = new uint[traverseAdjustmentCalculator.AdjustedPointPositions.Count];
							foreach (KeyValuePair<Point, Brimeto.SCS900.Framework.Data.Tuple<RDTotalStation, ICoordinate>> keyValuePair in traverseAdjustmentCalculator.AdjustedPointPositions)
							{
								if (coordinates)
								{
									// Adjusted stations are taken out of the removed set so they
									// are not dropped later.
									this.RemovedPointSerials.Remove(keyValuePair.Value.Item1.SerialNumber);
									Point3D adjustedPosition = keyValuePair.Value.Item2.Position;
									TravAdjusted travAdjusted = new TravAdjusted(adjustedPosition.X, adjustedPosition.Y, traverseAdjustmentCalculator.HorizontalQuality, adjustedPosition.Z, traverseAdjustmentCalculator.ElevationQuality);
									TravAdjustedCoord.AddTravAdjustedCoord(this.compEngine.Project, keyValuePair.Key, travAdjusted, traverse.SerialNumber);
									this.PointStore.AddCoordinate2(keyValuePair.Key.SerialNumber, travAdjusted, this.transformer.ITransformer);
									result = true;
									// Collects the serials of the stored points for the adjustment
									// result; slots stay zero when nothing is stored.
									array[num11++] = keyValuePair.Key.SerialNumber;
								}
							}
							if (!coordinates)
							{
								foreach (KeyValuePair<Point, Brimeto.SCS900.Framework.Data.Tuple<RDTotalStation, ICoordinate>> keyValuePair2 in traverseAdjustmentCalculator.AdjustedPointPositions)
								{
									Point3D position = keyValuePair2.Value.Item2.Position;
									foreach (ICoordinate coordinate in keyValuePair2.Key.Coordinates)
									{
										if (coordinate is TravAdjusted)
										{
											Point3D position2 = coordinate.Position;
											double num12 = position2.X;
											// Stored TravAdjusted positions hold X and Y swapped
											// relative to the adjusted position, so they are
											// swapped back before taking the difference.
											position2.X = position2.Y;
											position2.Y = num12;
											Vector3D vector3D2 = position - position2;
											double num13 = Math.Sqrt(vector3D2.X * vector3D2.X + vector3D2.Y * vector3D2.Y);
											// Keeps the point with the largest horizontal or
											// vertical shift beyond the static compare tolerances;
											// NaN components are ignored.
											if (((!double.IsNaN(num13) && num13 > num10) || (!double.IsNaN(vector3D2.Z) && Math.Abs(vector3D2.Z) > num9)) && (point == null || num13 > vector3D.Length2D || Math.Abs(vector3D2.Z) > Math.Abs(vector3D.Z)))
											{
												point = keyValuePair2.Key;
												vector3D = vector3D2;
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
								// Rotates the easting and northing misclosures into along-line and
								// cross-line parts, first raw, then adjusted.
								traverseAdjustmentCalculator.RotateMisclosure(traverseAdjustmentCalculator.RawEastingMisclosure, traverseAdjustmentCalculator.RawNorthingMisclosure, out num7, out num8);
								residuals.RawLongitudinalMisclosure = num7;
								residuals.RawTransversalMisclosure = num8;
								traverseAdjustmentCalculator.RotateMisclosure(traverseAdjustmentCalculator.MidEastingMisclosure, traverseAdjustmentCalculator.MidNorthingMisclosure, out num7, out num8);
								residuals.LongitudinalMisclosure = num7;
								residuals.TransversalMisclosure = num8;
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
								residuals.AdjustedPoints = array;
								residuals.IsLatest = true;
								residuals.IsOfficeComputed = true;
								// DateTime.Now is converted to UTC; DateTime.UtcNow gives the same
								// value.
								residuals.AdjustmentDateUTC = DateTime.Now.ToUniversalTime();
								residuals.StationResults = traverseAdjustmentCalculator.TraverseStationResults;
								residuals.FixedPointResults = traverseAdjustmentCalculator.FixedPointResults;
								traverse.SetAdjustmentResult(residuals);
								// Removes one pending entry for the first station; it is reduced
								// only when no other traverse still has it pending.
								this.PendingStationSerials.Remove(traverse.FirstStation.SerialNumber);
								if (!this.PendingStationSerials.Contains(traverse.FirstStation.SerialNumber))
								{
									this.ReduceTotalStationObservations(traverse.FirstStation);
								}
								// When the last station backsights the previous station, it is not
								// reduced here.
								if (!traverse.LastStationBacksightsPreviousStation)
								{
									this.PendingStationSerials.Remove(traverse.LastStation.SerialNumber);
									if (!this.PendingStationSerials.Contains(traverse.LastStation.SerialNumber))
									{
										this.ReduceTotalStationObservations(traverse.LastStation);
									}
								}
							}
							// Raised in either mode when a stored adjustment differs from the new
							// one beyond tolerance.
							if (point != null)
							{
								TraverseNeedsRecomputeFailure traverseNeedsRecomputeFailure = new TraverseNeedsRecomputeFailure(traverse, point, vector3D, this.Units);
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

		internal void Run(Project A_0)
		{
			// Runs the computation steps before mean results are processed, so the means use the
			// finished computations.
			this.RunComputationSteps(A_0);
			this.ProcessMeanResults();
		}
	}

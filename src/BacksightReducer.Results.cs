using System;
using System.Collections;
using System.Collections.Generic;
#if CF
using CompactFrameworkFakeUtilities;
#endif
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;

using Brimeto.SCS900.Data.VclData;

	internal partial class BacksightReducer
	{
		private void CheckPointTolerances(Hashtable pointEvents, ProgressLoop progress)
		{
			foreach (DictionaryEntry entry in pointEvents)
			{
				if (progress != null)
				{
					progress.Move();
				}
				ArrayList events = (ArrayList)entry.Value;
				if (events.Count <= 1)
				{
					continue;
				}
				PointDerivationEvent horizontalLeader = this.FindFirstResultWithComponent(events, CoordComponentType.Horizontal);
				PointDerivationEvent elevationLeader = this.FindFirstResultWithComponent(events, CoordComponentType.Elevation);
				PointDerivationEvent heightLeader = this.FindFirstResultWithComponent(events, CoordComponentType.EllipsHeight);
				foreach (PointDerivationEvent derivationEvent in events)
				{
					if (derivationEvent.ResultCoordinate != null)
					{
						double horizontalDelta = double.NaN;
						double verticalDelta = double.NaN;
						if (derivationEvent.ResultCoordinate.HasHorizontal && (((horizontalLeader != null) && (horizontalLeader != derivationEvent)) && horizontalLeader.ResultCoordinate.HasHorizontal))
						{
							Component leaderComponent = horizontalLeader.ResultCoordinate.GetComponent(CoordComponentType.Horizontal);
							Component component = derivationEvent.ResultCoordinate.GetComponent(CoordComponentType.Horizontal);
							double distance = Math.Sqrt(Math.Pow(leaderComponent[0] - component[0], 2.0) + Math.Pow(leaderComponent[1] - component[1], 2.0));
							double tolerance = (double)this.CompSettings.GetParameterOnLevel("gen.sv.compare_within.X", component.CoordQuality);
							if (distance > tolerance)
							{
								derivationEvent.ExceedLimitHorizontal = true;
								horizontalDelta = distance;
							}
						}
						if (derivationEvent.ResultCoordinate.HasElevation && (((elevationLeader != null) && (elevationLeader != derivationEvent)) && elevationLeader.ResultCoordinate.HasElevation))
						{
							Component leaderComponent = elevationLeader.ResultCoordinate.GetComponent(CoordComponentType.Elevation);
							Component component = derivationEvent.ResultCoordinate.GetComponent(CoordComponentType.Elevation);
							double difference = Math.Abs(leaderComponent[0] - component[0]);
							double tolerance = (double)this.CompSettings.GetParameterOnLevel("gen.sv.compare_within.dE", component.CoordQuality);
							if (difference > tolerance)
							{
								derivationEvent.ExceedLimitElevation = true;
								verticalDelta = difference;
							}
						}
						if (derivationEvent.ResultCoordinate.HasEllipsHeight && (((heightLeader != null) && (heightLeader != derivationEvent)) && heightLeader.ResultCoordinate.HasEllipsHeight))
						{
							Component leaderComponent = heightLeader.ResultCoordinate.GetComponent(CoordComponentType.EllipsHeight);
							Component component = derivationEvent.ResultCoordinate.GetComponent(CoordComponentType.EllipsHeight);
							double difference = Math.Abs(leaderComponent[0] - component[0]);
							double tolerance = (double)this.CompSettings.GetParameterOnLevel("gen.sv.compare_within.dE", component.CoordQuality);
							if (difference > tolerance)
							{
								derivationEvent.ExceedLimitEllipsoidHeight = true;
								verticalDelta = difference;
							}
						}
						if (!double.IsNaN(horizontalDelta) || !double.IsNaN(verticalDelta))
						{
							this.AddEvent(new PointDerivationToleranceFailureEvent(derivationEvent.ComputedPoint, horizontalDelta, verticalDelta, this.units));
						}
					}
				}
			}
		}

		private ICoordinate ConvertToLocalCoordinate(ICoordinate coordinate, uint pointId)
		{
			if (coordinate.CoordSystem == CoordSystem.LCS)
			{
				return coordinate;
			}
			try
			{
				if (coordinate.CoordSystem == CoordSystem.Global && !coordinate.HasComponent(CoordComponentType.Horizontal) && coordinate.HasComponent(CoordComponentType.Z))
				{
					ICoordinate localCoordinate = this.Adjuster.GetCoordinate(pointId, CoordSystem.LCS, CoordComponentType.Horizontal);
					if (localCoordinate == null)
					{
						return null;
					}
					double localEllipsoidHeight = this.Transformer.ITransformer.GetLocalEllipsoidHeight(localCoordinate.GetComponent(CoordComponentType.Horizontal) as HorizontalComponent, coordinate.GetComponent(CoordComponentType.Z)[0]);
					return CoordinateManager_NoCoordinateTransformation.BuildCoordinate(new CoordType(CoordSystem.LCS, CoordComponentType.Z), double.NaN, double.NaN, CoordQuality.ImpossibleToRetrieveQuality, EnabledStatus.BothAccepted, double.NaN, CoordQuality.ImpossibleToRetrieveQuality, EnabledStatus.BothAccepted, localEllipsoidHeight, coordinate.GetComponent(CoordComponentType.Z).CoordQuality, EnabledStatus.BothAccepted);
				}
				return this.Transformer.ITransformer.Transform(coordinate, new CoordType(CoordSystem.LCS, coordinate.CoordComponentTypesCombined));
			}
			catch (CoordinateSystemDefinition.OutOfBoundsException)
			{
				return null;
			}
		}

		private CoordComponentType ReportComponentQuality(ICoordinate coordinate, SurveyCoordinate surveyCoordinate, uint pointNumber, string pointLabel)
		{
			CoordComponentType ct = 0;
			if(coordinate.HasComponent(CoordComponentType.Horizontal))
			{ 
				Component cmpH = coordinate.GetComponent(CoordComponentType.Horizontal);
				if(cmpH.Enabled != EnabledStatus.NoneAccepted)
				{
					surveyCoordinate.SetHorizontal(cmpH[0], cmpH[1], cmpH.CoordQuality, cmpH.MaxStdDev);
					ct |= CoordComponentType.Horizontal;
				}
			}
			if(coordinate.HasComponent(CoordComponentType.Elevation))
			{
				Component cmpE = coordinate.GetComponent(CoordComponentType.Elevation);
				if(cmpE.Enabled != EnabledStatus.NoneAccepted)
				{
					surveyCoordinate.SetElevation(cmpE[0], cmpE.CoordQuality, cmpE.StdDev[0]);
					ct |= CoordComponentType.Elevation;
				}
			}
			if(coordinate.HasComponent(CoordComponentType.EllipsHeight))
			{
				Component cmpZ = coordinate.GetComponent(CoordComponentType.EllipsHeight);
				if(cmpZ.Enabled != EnabledStatus.NoneAccepted)
				{
					surveyCoordinate.SetEllipsHeight(cmpZ[0], cmpZ.CoordQuality, cmpZ.StdDev[0]);
					ct |= CoordComponentType.EllipsHeight;
				}
			}
			surveyCoordinate.PointNumber = pointNumber;
			surveyCoordinate.PointLabel = pointLabel;
			return ct;
		}

		/// <summary>
		/// Converts from an Enabled Status to a Raw Data Storage level.
		/// </summary>
		/// <param name="status">Enabled status to convert.
		/// </param>
		/// <returns>A value from the RawDataStatus class. 
		/// </returns>
		public static RawDataStatus ToRawDataStatus(EnabledStatus status)
		{
			switch (status)
			{
			case EnabledStatus.NoneAccepted:
				return RawDataStatus.NONE;

			case EnabledStatus.BothAccepted:
				return RawDataStatus.BOTH;

			case EnabledStatus.OnlyHorizontalAccepted:
				return RawDataStatus.HORIZONTAL;

			default:
				throw new ArgumentException("Also", "EnabledStatus");
			}
		}

		private PointDerivationEvent FindFirstResultWithComponent(IList events, CoordComponentType component)
		{
			if(events == null)
			{
				return null;
			}
			foreach (PointDerivationEvent derivationEvent in events)
			{
				if (derivationEvent.IsResultant)
				{
					if((derivationEvent.ComputedComponents & component) != 0)
					{
						return derivationEvent;
					}
				}
			}
			return null;
		}

		private void ProcessMeanResults()
		{
			List<ICompengineEvent> events = new List<ICompengineEvent>(this.Events);
			foreach (ICompengineEvent compengineEvent in events)
			{
				IResultBag resultBag = compengineEvent as IResultBag;
				if (resultBag == null)
				{
					continue;
				}
				if (resultBag.HasResults)
				{
					foreach (IMeanResult result in resultBag.Results)
					{
						if (result.IsResultOfMean)
						{
							MeanResultDispatcher.Dispatch(this, result);
						}
					}
				}
			}
		}
	}

/*
 * Turns sideshot derivation events into weighted mean points. CalculateSideshots groups every
 * derivation by its computed point into a PointAccumulator. It skips points that serve as a from
 * point of any derivation. For each remaining point it builds a SurveyCoordinate from the
 * accumulated means and checks the component against the resultant derivations. It then adds a
 * PointDerivedFromWeightedMean event and runs ComputeWithEvents once for all such points.
 * BuildDerivationText assembles a text of the rounded values a single derivation computed.
 */
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.Settings;
using Brimeto.Vce.Interfaces.Core;
using Brimeto.Vce.Units;

internal partial class BacksightReducer
{
	#region BuildDerivationText
	/// <summary>
	/// Builds a text of the rounded components computed by a point derivation event.
	/// </summary>
	/// <param name="derivation">Point derivation event</param>
	/// <param name="description">Additional description</param>
	private void BuildDerivationText( PointDerivationEvent derivation, string description )
	{
		// One fragment is appended for each component flagged in ComputedComponents, in the order
		// horizontal, elevation, ellipsoid height.
		string text = string.Empty;

		// ComputedComponents is a flag set, so a bitwise test selects each part. A part that is
		// flagged but missing from the result coordinate gets the alternative fragment instead of
		// values.
		if( ( derivation.ComputedComponents & CoordComponentType.Horizontal ) != 0 )
		{
			if( ( ( Coordinate )derivation.ResultCoordinate ).HasHorizontal )
			{
				Component horizontal = ( ( Coordinate )derivation.ResultCoordinate ).GetComponent( CoordComponentType.Horizontal );
				// Horizontal carries two values at indexes 0 and 1, each rounded to 4 decimals;
				// for example 1234.567891 becomes 1234.5679.
				text += string.Format( XorCharTransform.Transform( "", 59485 ),
									   Rounding.Round( horizontal[0], 4 ), Rounding.Round( horizontal[1], 4 ) );
			}
			else
			{
				text += XorCharTransform.Transform( "", 60738 );
			}
		}

		if( ( derivation.ComputedComponents & CoordComponentType.Elevation ) != 0 )
		{
			if( ( ( Coordinate )derivation.ResultCoordinate ).HasElevation )
			{
				Component elevation = ( ( Coordinate )derivation.ResultCoordinate ).GetComponent( CoordComponentType.Elevation );
				text += string.Format( XorCharTransform.Transform( "", 61323 ), Rounding.Round( elevation[0], 4 ) );
			}
			else
			{
				text += XorCharTransform.Transform( "", 62075 );
			}
		}

		if( ( derivation.ComputedComponents & CoordComponentType.EllipsHeight ) != 0 )
		{
			if( ( ( Coordinate )derivation.ResultCoordinate ).HasEllipsHeight )
			{
				Component ellipsHeight = ( ( Coordinate )derivation.ResultCoordinate ).GetComponent( CoordComponentType.EllipsHeight );
				text += string.Format( XorCharTransform.Transform( "", 59262 ), Rounding.Round( ellipsHeight[0], 4 ) );
			}
			else
			{
				text += XorCharTransform.Transform( "", 58649 );
			}
		}
	}
	#endregion

	#region CalculateSideshots
	/// <summary>
	/// Derives weighted mean points from the sideshots using the given calculation method.
	/// </summary>
	/// <param name="calculationMethod">Sideshot calculation method</param>
	internal void CalculateSideshots( SideshotCalculationMethod calculationMethod )
	{
		// The default enum value means no sideshot calculation, and the method returns without
		// adding any events.
		if( calculationMethod == default( SideshotCalculationMethod ) )
			return;

		IConcordanceAccess concordance = compEngine.Project.Concordance;
		var points = new Dictionary<uint, PointAccumulator>();
		var fromPointIds = new List<uint>();
		// The table is keyed by computed point id, and each value is an ArrayList of derivation
		// events, as the casts below rely on.
		Hashtable derivations = PointDerivationEvent.RemovePDEOverhead( Events );

		// 1) collect the derivations of every computed point
		foreach( DictionaryEntry entry in derivations )
		{
			foreach( PointDerivationEvent derivation in ( ArrayList )entry.Value )
			{
				ICollection fromPoints = derivation.GetFromPoints( concordance );
				foreach( uint fromPointId in fromPoints )
				{
					if( !fromPointIds.Contains( fromPointId ) )
						fromPointIds.Add( fromPointId );
				}
				// One accumulator per computed point is created on first sight with the chosen
				// method, and every derivation of that point is classified into it.
				if( !points.ContainsKey( derivation.ComputedPoint ) )
					points.Add( derivation.ComputedPoint, new PointAccumulator( calculationMethod ) );

				points[derivation.ComputedPoint].ClassifyDerivation( derivation, concordance );
			}
		}
		// Accumulation runs only after all derivations are classified, so each mean sees every
		// derivation of its point.
		foreach( PointAccumulator accumulator in points.Values )
		{
			accumulator.AccumulateObservations();
		}

		// 2) create weighted mean points for the collected points
		var components = new Dictionary<uint, CoordinateComponent>();
		var pointEvents = new List<ICompengineEvent>();
		var allEvents = new List<ICompengineEvent>();
		foreach( uint pointId in points.Keys )
		{
			// A point that any derivation was computed from never receives a weighted mean here.
			// Flagged points and points without any observations are skipped too.
			if( fromPointIds.Contains( pointId ) ) continue;
			PointAccumulator accumulator = points[pointId];
			if( accumulator.IsFlagged ) continue;
			if( !accumulator.HasElevationObservations && !accumulator.HasEllipsHeightObservations && !accumulator.HasHorizontalObservations ) continue;

			// The list is reused for every point, so it is cleared before each point's events are
			// gathered; the same event is added once at most.
			pointEvents.Clear();
			CoordinateComponent component = FindPoint( pointId );
			bool elevationEnabled = component.ElevationEnabled;
			bool ellipsHeightEnabled = component.EllipsHeightEnabled;
			var coordinate = new SurveyCoordinate( transformer.ITransformer );

			// The first pass takes only components where the accumulator reports a better value.
			// Elevation and ellipsoid height are also skipped when already enabled on the
			// component; horizontal has no such check.
			if( accumulator.HasBetterElevation && !elevationEnabled )
			{
				coordinate.SetElevation( accumulator.ElevationMean, accumulator.ElevationQuality );
				foreach( PointDerivationEvent ev in accumulator.ElevationEvents )
				{
					if( !pointEvents.Contains( ev ) )
						pointEvents.Add( ev );
				}
			}
			if( accumulator.HasBetterEllipsHeight && !ellipsHeightEnabled )
			{
				coordinate.SetEllipsHeight( accumulator.EllipsHeightMean, accumulator.EllipsHeightQuality );
				foreach( PointDerivationEvent ev in accumulator.EllipsHeightEvents )
				{
					if( !pointEvents.Contains( ev ) )
						pointEvents.Add( ev );
				}
			}
			if( accumulator.HasBetterHorizontal )
			{
				double[] horizontalMean = accumulator.HorizontalMean;
				coordinate.SetHorizontal( horizontalMean[0], horizontalMean[1], accumulator.HorizontalQuality );
				foreach( PointDerivationEvent ev in accumulator.HorizontalEvents )
				{
					if( !pointEvents.Contains( ev ) )
						pointEvents.Add( ev );
				}
			}

			// A point with no better component is dropped here, even if it has observations,
			// because the fill-in pass below is never reached.
			if( pointEvents.Count == 0 ) continue;

			// The component is cleared before ComputeComponentTypes is asked which components the
			// new coordinate supplies.
			component.ResetElevation();
			component.ResetEllipsHeight();
			component.ResetHorizontal();
			CoordComponentType inputComps = component.ComputeComponentTypes( coordinate );
			// When any height is set, height types that were enabled before the reset are added to
			// inputComps, even though no value for them was set on the coordinate.
			if( coordinate.HasElevation || coordinate.HasEllipsHeight )
			{
				if( elevationEnabled )
					inputComps |= CoordComponentType.Elevation;
				if( ellipsHeightEnabled )
					inputComps |= CoordComponentType.EllipsHeight;
			}

			// Validate the components against the resultant derivations
			if( inputComps != 0 )
			{
				foreach( PointDerivationEvent derivation in ( ArrayList )derivations[pointId] )
				{
					if( !derivation.IsResultant ) continue;
					// Only the parts a resultant derivation computed beyond inputComps are
					// validated. For example, with inputComps = Horizontal and a derivation of
					// Horizontal|Elevation, remaining is Elevation.
					CoordComponentType remaining = derivation.ComputedComponents & ~inputComps;
					var result = ( Coordinate )derivation.ResultCoordinate;
					if( ( remaining & CoordComponentType.Elevation ) != 0 && result.HasComponent( CoordComponentType.Elevation ) )
					{
						Component elevation = result.GetComponent( CoordComponentType.Elevation );
						component.ValidateElevation( elevation[0], elevation.CoordQuality );
					}
					if( ( remaining & CoordComponentType.EllipsHeight ) != 0 && result.HasComponent( CoordComponentType.EllipsHeight ) )
					{
						Component ellipsHeight = result.GetComponent( CoordComponentType.EllipsHeight );
						component.ValidateEllipsHeight( ellipsHeight[0], ellipsHeight.CoordQuality );
					}
					if( ( remaining & CoordComponentType.Horizontal ) != 0 && result.HasComponent( CoordComponentType.Horizontal ) )
					{
						Component horizontal = result.GetComponent( CoordComponentType.Horizontal );
						component.ValidateHorizontal( horizontal[0], horizontal[1], horizontal.CoordQuality );
					}
				}
			}

			// The second pass fills still-unset components from any observations, better or not.
			// It runs after inputComps and validation, so these fill-ins are not counted in
			// inputComps.
			if( !coordinate.HasElevation && accumulator.HasElevationObservations && !elevationEnabled )
			{
				coordinate.SetElevation( accumulator.ElevationMean, accumulator.ElevationQuality );
				foreach( PointDerivationEvent ev in accumulator.ElevationEvents )
				{
					if( !pointEvents.Contains( ev ) )
						pointEvents.Add( ev );
				}
			}
			if( !coordinate.HasEllipsHeight && accumulator.HasEllipsHeightObservations && !ellipsHeightEnabled )
			{
				coordinate.SetEllipsHeight( accumulator.EllipsHeightMean, accumulator.EllipsHeightQuality );
				foreach( PointDerivationEvent ev in accumulator.EllipsHeightEvents )
				{
					if( !pointEvents.Contains( ev ) )
						pointEvents.Add( ev );
				}
			}
			if( !coordinate.HasHorizontal && accumulator.HasHorizontalObservations )
			{
				double[] horizontalMean = accumulator.HorizontalMean;
				coordinate.SetHorizontal( horizontalMean[0], horizontalMean[1], accumulator.HorizontalQuality );
				foreach( PointDerivationEvent ev in accumulator.HorizontalEvents )
				{
					if( !pointEvents.Contains( ev ) )
						pointEvents.Add( ev );
				}
			}

			// A point whose inputComps is zero gets no event even if the fill-in pass set values.
			if( inputComps != 0 )
			{
				components.Add( pointId, component );
				var observations = new List<CompResult>();
				var computedFrom = new List<uint>();
				foreach( PointDerivationEvent ev in pointEvents )
				{
					// Only single-station events supply observation data; trajectory events add
					// just their from point. Both lists are deduplicated.
					var singleStation = ev as PointDerivedFromSingleStation;
					if( singleStation != null )
					{
						observations.Add( singleStation.ObsData );
						if( !computedFrom.Contains( singleStation.ComputedFrom ) )
							computedFrom.Add( singleStation.ComputedFrom );
					}
					var trajectory = ev as PointDerivedFromTrajectory;
					if( trajectory != null )
					{
						if( !computedFrom.Contains( trajectory.ComputedFrom ) )
							computedFrom.Add( trajectory.ComputedFrom );
					}
				}
				var weightedMean = new PointDerivedFromWeightedMean( pointId, coordinate.BuildCoordinate(), inputComps,
																	 computedFrom, observations, true, accumulator.IsAdjustedMethod );
				// The mean event is appended after the point's derivation events, so allEvents
				// lists each point's derivations followed by its weighted mean.
				pointEvents.Add( weightedMean );
				AddEvent( weightedMean );
				allEvents.AddRange( pointEvents );
			}
		}

		// The computation runs once for all collected points, and only if at least one point
		// received a weighted mean.
		if( components.Count > 0 )
		{
			ComputeWithEvents( components, allEvents );
		}
	}
	#endregion
}

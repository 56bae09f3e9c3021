/*
 * Updates two point tables from adjuster coordinates at a given quality, and reports points whose
 * components are still missing. SplitPointsByQuality gets, for each adjuster id, the component
 * types available at that quality. It files them by whether the id is in PrimaryEntries or
 * SecondaryEntries. ApplyPointChanges passes those results to IsPointUsable, counts the points
 * that accept something, and moves accepted secondary points into PrimaryEntries.
 * ComputeWithEvents then stores recomputed results and adds a warning or an error for each point
 * that still lacks components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.Results.ComputationEngine;

internal partial class BacksightReducer
{
	/// <summary>
	/// Once a point with this quality is counted as usable, ApplyPointChanges returns at once.
	/// </summary>
	private const CoordQuality StopQuality = (CoordQuality)9000;

	/// <summary>
	/// Single-bit flags that are ORed together into component masks.
	/// </summary>
	private const CoordComponentType HorizontalComponent = (CoordComponentType)1;

	private const CoordComponentType ElevationComponent = (CoordComponentType)2;

	private const CoordComponentType EllipsHeightComponent = (CoordComponentType)4;

	/// <summary>
	/// Value 7 with every flag set; ComputeWithEvents compares masks against it to tell partly
	/// computed points from points with nothing computed.
	/// </summary>
	private const CoordComponentType AllComponents = HorizontalComponent | ElevationComponent | EllipsHeightComponent;

	/// <summary>
	/// SplitPointsByQuality asks for this system first, with all components; it uses
	/// SecondCoordSystem only when this returns null.
	/// </summary>
	private const CoordSystem FirstCoordSystem = (CoordSystem)2;

	private const CoordSystem SecondCoordSystem = (CoordSystem)0;

	/// <summary>
	/// Returns how many points accepted at least one component. Each key must be in only one table,
	/// so finding it in the other table throws. A point that is not yet known in any component is
	/// skipped when requireKnown is set. Passes first check firstComponents; a second round, using
	/// secondComponents, runs only when allowFallback is set and nothing was usable.
	/// </summary>
	private int ApplyPointChanges(Dictionary<uint, PointComponents> primaryChanges, Dictionary<uint, PointComponents> secondaryChanges, bool requireKnown, bool allowFallback)
	{
		int usableCount = 0;
		foreach (KeyValuePair<uint, PointComponents> change in primaryChanges)
		{
			if (SecondaryEntries.ContainsKey(change.Key))
			{
				throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
			}
			CoordinateComponent point = PrimaryEntries[change.Key];
			PointComponents components = change.Value;
			bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
			if (requireKnown && !known)
			{
				continue;
			}
			// Passing false checks the firstComponents list.
			if (!IsPointUsable(components, point, false))
			{
				continue;
			}
			usableCount++;
			if (components.quality == StopQuality)
			{
				return usableCount;
			}
		}
		// Holds the numbers of promoted points so they can be removed from SecondaryEntries after
		// the passes.
		ArrayList items = new ArrayList();
		foreach (KeyValuePair<uint, PointComponents> change in secondaryChanges)
		{
			if (PrimaryEntries.ContainsKey(change.Key))
			{
				throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
			}
			CoordinateComponent point = SecondaryEntries[change.Key];
			PointComponents components = change.Value;
			bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
			if (requireKnown && !known)
			{
				continue;
			}
			if (IsPointUsable(components, point, false))
			{
				PrimaryEntries.Add(point.PointNumber, point);
				items.Add(point.PointNumber);
				usableCount++;
				// On this early return the removal loops are skipped, so the current point is
				// removed here.
				if (components.quality == StopQuality)
				{
					SecondaryEntries.Remove(point.PointNumber);
					return usableCount;
				}
			}
		}
		foreach (uint pointNumber in items)
		{
			SecondaryEntries.Remove(pointNumber);
		}
		// Example: if no point accepted anything at the first component lists, usableCount is 0
		// and both tables are tried again with secondComponents.
		if (allowFallback && usableCount == 0)
		{
			foreach (KeyValuePair<uint, PointComponents> change in primaryChanges)
			{
				if (SecondaryEntries.ContainsKey(change.Key))
				{
					throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
				}
				CoordinateComponent point = PrimaryEntries[change.Key];
				PointComponents components = change.Value;
				bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
				if (requireKnown && !known)
				{
					continue;
				}
				if (IsPointUsable(components, point, true))
				{
					usableCount++;
					if (components.quality == StopQuality)
					{
						return usableCount;
					}
				}
			}
			foreach (KeyValuePair<uint, PointComponents> change in secondaryChanges)
			{
				if (PrimaryEntries.ContainsKey(change.Key))
				{
					throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
				}
				CoordinateComponent point = SecondaryEntries[change.Key];
				PointComponents components = change.Value;
				bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
				if (requireKnown && !known)
				{
					continue;
				}
				if (IsPointUsable(components, point, true))
				{
					PrimaryEntries.Add(point.PointNumber, point);
					items.Add(point.PointNumber);
					usableCount++;
					if (components.quality == StopQuality)
					{
						SecondaryEntries.Remove(point.PointNumber);
						return usableCount;
					}
				}
			}
		}
		// Remove returns false for keys already removed at the first loop, so a number removed
		// twice does no harm.
		foreach (uint pointNumber in items)
		{
			SecondaryEntries.Remove(pointNumber);
		}
		return usableCount;
	}

	/// <summary>
	/// Returns true if any id has components at the quality, even an id that is in neither table.
	/// UseEnabledAsCheck is set to true during the scan and restored afterward. An id in both
	/// tables goes into both outputs, which makes ApplyPointChanges throw.
	/// </summary>
	private bool SplitPointsByQuality(CoordQuality quality, out Dictionary<uint, PointComponents> primaryPoints, out Dictionary<uint, PointComponents> secondaryPoints)
	{
		primaryPoints = new Dictionary<uint, PointComponents>();
		secondaryPoints = new Dictionary<uint, PointComponents>();
		bool found = false;
		bool useEnabledAsCheck = Adjuster.UseEnabledAsCheck;
		Adjuster.UseEnabledAsCheck = true;
		foreach (uint key in Adjuster.Ids)
		{
			PointComponents components = new PointComponents();
			components.firstCoordinate = Adjuster.GetCoordinate(key, FirstCoordSystem, AllComponents);
			if (components.firstCoordinate != null)
			{
				components.firstComponents = CoordinateRegistry.GetComponentTypesAtQuality(components.firstCoordinate, quality, false);
				components.secondComponents = CoordinateRegistry.GetComponentTypesAtQuality(components.firstCoordinate, quality, true);
			}
			else
			{
				// Only horizontal and ellipsoid height are requested from this system, which
				// matches the pair that IsPointUsable requires on this path.
				components.secondCoordinate = Adjuster.GetCoordinate(key, SecondCoordSystem, HorizontalComponent | EllipsHeightComponent);
				components.firstComponents = CoordinateRegistry.GetComponentTypesAtQuality(components.secondCoordinate, quality, false);
				components.secondComponents = CoordinateRegistry.GetComponentTypesAtQuality(components.secondCoordinate, quality, true);
			}
			components.quality = quality;
			// Ids with no component types at this quality in either list are left out.
			if (components.firstComponents.Count == 0 && components.secondComponents.Count == 0)
			{
				continue;
			}
			found = true;
			if (PrimaryEntries.ContainsKey(key))
			{
				primaryPoints[key] = components;
			}
			if (SecondaryEntries.ContainsKey(key))
			{
				secondaryPoints[key] = components;
			}
		}
		Adjuster.UseEnabledAsCheck = useEnabledAsCheck;
		return found;
	}

	/// <summary>
	/// With a first coordinate, each listed component is checked on its own: it is skipped when the
	/// point already has it at a quality value equal or higher. For example, a known quality of 3
	/// skips a new 5 but validates a new 2. Otherwise the point's Validate…AndNotify method
	/// decides. With only a second coordinate, horizontal and ellipsoid height must both be listed,
	/// and TrySetSourceCoordinate accepts or rejects both at once.
	/// </summary>
	private static bool IsPointUsable(PointComponents components, CoordinateComponent point, bool useSecondComponents)
	{
		CoordComponentType usableComponents = 0;
		List<CoordComponentType> types = useSecondComponents ? components.secondComponents : components.firstComponents;
		if (components.firstCoordinate != null)
		{
			if (types.Contains(HorizontalComponent))
			{
				Component horizontal = components.firstCoordinate.GetComponent(HorizontalComponent);
				if (!(point.IsHorizontalKnown && horizontal.CoordQuality >= point.HorizontalQuality)
					&& point.ValidateHorizontalAndNotify(horizontal[0], horizontal[1], horizontal.CoordQuality, horizontal.MaxStdDev))
				{
					usableComponents |= HorizontalComponent;
				}
			}
			if (types.Contains(ElevationComponent))
			{
				Component elevation = components.firstCoordinate.GetComponent(ElevationComponent);
				if (!(point.HasElevation && elevation.CoordQuality >= point.ElevationQuality)
					&& point.ValidateElevationAndNotify(elevation[0], elevation.CoordQuality, elevation.StdDev[0]))
				{
					usableComponents |= ElevationComponent;
				}
			}
			if (types.Contains(EllipsHeightComponent))
			{
				Component height = components.firstCoordinate.GetComponent(EllipsHeightComponent);
				if (!(point.EllipsHeightKnown && height.CoordQuality >= point.EllipsHeightQuality)
					&& point.ValidateEllipsHeightAndNotify(height[0], height.CoordQuality, height.StdDev[0]))
				{
					usableComponents |= EllipsHeightComponent;
				}
			}
		}
		else if (components.secondCoordinate != null
			&& types.Contains(HorizontalComponent)
			&& types.Contains(EllipsHeightComponent)
			&& point.TrySetSourceCoordinate(components.secondCoordinate))
		{
			usableComponents = HorizontalComponent | EllipsHeightComponent;
		}
		return usableComponents != 0;
	}

	/// <summary>
	/// A point already in knownPoints throws; otherwise the point is stored under its number,
	/// replacing any earlier pending record.
	/// </summary>
	private void RegisterUpdatedPoint(CoordinateComponent point)
	{
		if (knownPoints.ContainsKey(point.PointNumber))
		{
			throw new Exception(XorCharTransform.Transform(string.Empty, 58963));
		}
		pendingStationRecords[point.PointNumber] = point;
	}

	/// <summary>
	/// Looks in FindTotalStation first, then SecondaryEntries; returns null when neither has the
	/// number.
	/// </summary>
	internal CoordinateComponent FindPoint(uint pointNumber)
	{
		CoordinateComponent point = FindTotalStation(pointNumber);
		if (point != null)
		{
			return point;
		}
		if (SecondaryEntries.TryGetValue(pointNumber, out point))
		{
			return point;
		}
		return null;
	}

	/// <summary>
	/// Uses the reducer's own Events list.
	/// </summary>
	private void ComputeAllPoints(Dictionary<uint, CoordinateComponent> points)
	{
		ComputeWithEvents(points, Events);
	}

	private void ComputeWithEvents(Dictionary<uint, CoordinateComponent> points, List<ICompengineEvent> events)
	{
		// Events are grouped once; a point with no events gets null from the Hashtable, and that
		// null goes to SelectRecomputed.
		Hashtable eventsByPoint = PointDerivationEvent.GroupEventsByPoint(events);
		foreach (CoordinateComponent point in points.Values)
		{
			ArrayList pointEvents = (ArrayList)eventsByPoint[point.PointNumber];
			Recomputed recomputed = SelectRecomputed(point, pointEvents);
			// A null result leaves any earlier entry in ComputedPoints as it is.
			if (recomputed != null)
			{
				ComputationResults.ComputedPoints[point.PointNumber] = recomputed;
			}
			CoordComponentType missingComponents = 0;
			if (!point.IsHorizontalKnown)
			{
				missingComponents |= HorizontalComponent;
			}
			// Elevation and ellipsoid height count as missing when they are unknown and also when
			// they are enabled.
			if (!point.HasElevation || point.ElevationEnabled)
			{
				missingComponents |= ElevationComponent;
			}
			if (!point.EllipsHeightKnown || point.EllipsHeightEnabled)
			{
				missingComponents |= EllipsHeightComponent;
			}
			if (missingComponents != 0)
			{
				// Example: missing only horizontal gives 1, which is less than 7, so a partial
				// warning is added; missing all three gives 7, so an error is added instead.
				if (missingComponents < AllComponents)
				{
					AddEvent(new PartiallyComputedPointWarning(point.PointNumber, missingComponents));
				}
				else
				{
					AddEvent(new NotComputedPointError(point.PointNumber));
				}
			}
		}
	}
}

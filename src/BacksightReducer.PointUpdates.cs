using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.Results.ComputationEngine;

internal partial class BacksightReducer
{
	private const CoordQuality StopQuality = (CoordQuality)9000;

	private const CoordComponentType HorizontalComponent = (CoordComponentType)1;

	private const CoordComponentType ElevationComponent = (CoordComponentType)2;

	private const CoordComponentType EllipsHeightComponent = (CoordComponentType)4;

	private const CoordComponentType AllComponents = HorizontalComponent | ElevationComponent | EllipsHeightComponent;

	private const CoordSystem FirstCoordSystem = (CoordSystem)2;

	private const CoordSystem SecondCoordSystem = (CoordSystem)0;

	private int ApplyPointChanges(Dictionary<uint, PointComponents> primaryChanges, Dictionary<uint, PointComponents> secondaryChanges, bool requireKnown, bool allowFallback)
	{
		int num = 0;
		foreach (KeyValuePair<uint, PointComponents> keyValuePair in primaryChanges)
		{
			if (SecondaryEntries.ContainsKey(keyValuePair.Key))
			{
				throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
			}
			CoordinateComponent point = PrimaryEntries[keyValuePair.Key];
			PointComponents components = keyValuePair.Value;
			bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
			if (requireKnown && !known)
			{
				continue;
			}
			if (!IsPointUsable(components, point, false))
			{
				continue;
			}
			num++;
			if (components.quality == StopQuality)
			{
				return num;
			}
		}
		ArrayList items = new ArrayList();
		foreach (KeyValuePair<uint, PointComponents> current in secondaryChanges)
		{
			if (PrimaryEntries.ContainsKey(current.Key))
			{
				throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
			}
			CoordinateComponent point = SecondaryEntries[current.Key];
			PointComponents components = current.Value;
			bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
			if (requireKnown && !known)
			{
				continue;
			}
			if (IsPointUsable(components, point, false))
			{
				PrimaryEntries.Add(point.PointNumber, point);
				items.Add(point.PointNumber);
				num++;
				if (components.quality == StopQuality)
				{
					SecondaryEntries.Remove(point.PointNumber);
					return num;
				}
			}
		}
		foreach (uint item in items)
		{
			SecondaryEntries.Remove(item);
		}
		if (allowFallback && num == 0)
		{
			foreach (KeyValuePair<uint, PointComponents> current2 in primaryChanges)
			{
				if (SecondaryEntries.ContainsKey(current2.Key))
				{
					throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
				}
				CoordinateComponent point = PrimaryEntries[current2.Key];
				PointComponents components = current2.Value;
				bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
				if (requireKnown && !known)
				{
					continue;
				}
				if (IsPointUsable(components, point, true))
				{
					num++;
					if (components.quality == StopQuality)
					{
						return num;
					}
				}
			}
			foreach (KeyValuePair<uint, PointComponents> current3 in secondaryChanges)
			{
				if (PrimaryEntries.ContainsKey(current3.Key))
				{
					throw new Exception(XorCharTransform.Transform(string.Empty, 61630));
				}
				CoordinateComponent point = SecondaryEntries[current3.Key];
				PointComponents components = current3.Value;
				bool known = point.IsHorizontalKnown || point.HasElevation || point.EllipsHeightKnown;
				if (requireKnown && !known)
				{
					continue;
				}
				if (IsPointUsable(components, point, true))
				{
					PrimaryEntries.Add(point.PointNumber, point);
					items.Add(point.PointNumber);
					num++;
					if (components.quality == StopQuality)
					{
						SecondaryEntries.Remove(point.PointNumber);
						return num;
					}
				}
			}
		}
		foreach (uint item2 in items)
		{
			SecondaryEntries.Remove(item2);
		}
		return num;
	}

	private bool SplitPointsByQuality(CoordQuality quality, out Dictionary<uint, PointComponents> primaryPoints, out Dictionary<uint, PointComponents> secondaryPoints)
	{
		primaryPoints = new Dictionary<uint, PointComponents>();
		secondaryPoints = new Dictionary<uint, PointComponents>();
		bool flag = false;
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
				components.secondCoordinate = Adjuster.GetCoordinate(key, SecondCoordSystem, HorizontalComponent | EllipsHeightComponent);
				components.firstComponents = CoordinateRegistry.GetComponentTypesAtQuality(components.secondCoordinate, quality, false);
				components.secondComponents = CoordinateRegistry.GetComponentTypesAtQuality(components.secondCoordinate, quality, true);
			}
			components.quality = quality;
			if (components.firstComponents.Count == 0 && components.secondComponents.Count == 0)
			{
				continue;
			}
			flag = true;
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
		return flag;
	}

	private static bool IsPointUsable(PointComponents components, CoordinateComponent point, bool useSecondComponents)
	{
		CoordComponentType coordComponentType = 0;
		List<CoordComponentType> types = useSecondComponents ? components.secondComponents : components.firstComponents;
		if (components.firstCoordinate != null)
		{
			if (types.Contains(HorizontalComponent))
			{
				Component horizontal = components.firstCoordinate.GetComponent(HorizontalComponent);
				if (!(point.IsHorizontalKnown && horizontal.CoordQuality >= point.HorizontalQuality)
					&& point.ValidateHorizontalAndNotify(horizontal[0], horizontal[1], horizontal.CoordQuality, horizontal.MaxStdDev))
				{
					coordComponentType |= HorizontalComponent;
				}
			}
			if (types.Contains(ElevationComponent))
			{
				Component elevation = components.firstCoordinate.GetComponent(ElevationComponent);
				if (!(point.HasElevation && elevation.CoordQuality >= point.ElevationQuality)
					&& point.ValidateElevationAndNotify(elevation[0], elevation.CoordQuality, elevation.StdDev[0]))
				{
					coordComponentType |= ElevationComponent;
				}
			}
			if (types.Contains(EllipsHeightComponent))
			{
				Component height = components.firstCoordinate.GetComponent(EllipsHeightComponent);
				if (!(point.EllipsHeightKnown && height.CoordQuality >= point.EllipsHeightQuality)
					&& point.ValidateEllipsHeightAndNotify(height[0], height.CoordQuality, height.StdDev[0]))
				{
					coordComponentType |= EllipsHeightComponent;
				}
			}
		}
		else if (components.secondCoordinate != null
			&& types.Contains(HorizontalComponent)
			&& types.Contains(EllipsHeightComponent)
			&& point.TrySetSourceCoordinate(components.secondCoordinate))
		{
			coordComponentType = HorizontalComponent | EllipsHeightComponent;
		}
		return coordComponentType != 0;
	}

	private void RegisterUpdatedPoint(CoordinateComponent point)
	{
		if (knownPoints.ContainsKey(point.PointNumber))
		{
			throw new Exception(XorCharTransform.Transform(string.Empty, 58963));
		}
		pendingStationRecords[point.PointNumber] = point;
	}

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

	private void ComputeAllPoints(Dictionary<uint, CoordinateComponent> points)
	{
		ComputeWithEvents(points, Events);
	}

	private void ComputeWithEvents(Dictionary<uint, CoordinateComponent> points, List<ICompengineEvent> events)
	{
		Hashtable hashtable = PointDerivationEvent.GroupEventsByPoint(events);
		foreach (CoordinateComponent current in points.Values)
		{
			ArrayList arrayList = (ArrayList)hashtable[current.PointNumber];
			Recomputed recomputed = SelectRecomputed(current, arrayList);
			if (recomputed != null)
			{
				ComputationResults.ComputedPoints[current.PointNumber] = recomputed;
			}
			CoordComponentType coordComponentType = 0;
			if (!current.IsHorizontalKnown)
			{
				coordComponentType |= HorizontalComponent;
			}
			if (!current.HasElevation || current.ElevationEnabled)
			{
				coordComponentType |= ElevationComponent;
			}
			if (!current.EllipsHeightKnown || current.EllipsHeightEnabled)
			{
				coordComponentType |= EllipsHeightComponent;
			}
			if (coordComponentType != 0)
			{
				if (coordComponentType < AllComponents)
				{
					AddEvent(new PartiallyComputedPointWarning(current.PointNumber, coordComponentType));
				}
				else
				{
					AddEvent(new NotComputedPointError(current.PointNumber));
				}
			}
		}
	}
}

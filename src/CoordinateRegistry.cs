/*
 * Keeps one coordinate manager per nonzero point id and answers questions about each point's
 * position in a given coordinate system. The constructor and AddCoordinate2 fill the dictionary
 * and leave out coordinates whose types are in BacksightReducer.GetRecomputedTypes. The query
 * methods find the point's manager and call GetPosition or
 * GetBestComponent_NoCoordinateTransformation. They then check which grid components the result
 * has and what quality they carry. The UseEnabledAsCheck flag is shared: the registry stores it
 * and pushes it into every manager it holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;

internal class CoordinateRegistry
{
	/// <summary>
	/// Holds only ids whose coordinate collection had at least one entry left after exclusion, so
	/// an id appears here only when it has a manager.
	/// </summary>
	private Dictionary<uint, CoordinateManager> managers = new Dictionary<uint, CoordinateManager>();

	private bool useEnabledAsCheck;

	/// <summary>
	/// Expects each entry of coordinates to be a DictionaryEntry with a uint key and a
	/// CoordinateCollection value; any other shape fails at the casts.
	/// </summary>
	public CoordinateRegistry(ICollection coordinates, ITransformer transformer)
	{
		foreach (DictionaryEntry dictionaryEntry in coordinates)
		{
			uint id = (uint)dictionaryEntry.Key;
			CoordinateCollection value = (CoordinateCollection)dictionaryEntry.Value;
			value = CoordinateCollection.Exclude(value, BacksightReducer.GetRecomputedTypes());
			// Exclude may hand back null or an empty collection, and such ids get no manager, so
			// IsRegistered reports them as unknown.
			if (value != null && value.Count > 0)
			{
				// The useEnabledAsCheck field is still false while the constructor runs, so these
				// first managers start with the flag off.
				CoordinateManager coordinateManager = new CoordinateManager(value, transformer);
				((CoordinateManager_NoCoordinateTransformation)coordinateManager).UseEnabledAsCheck = useEnabledAsCheck;
				managers[id] = coordinateManager;
			}
		}
	}

	public void AddCoordinate2(uint id, ICoordinate coordinate, ITransformer transformer)
	{
		if (coordinate == null)
		{
			return;
		}
		// Types are compared for exact equality, so a subclass of a recomputed type is not
		// filtered out here.
		Type type = ((object)coordinate).GetType();
		Type[] array = BacksightReducer.GetRecomputedTypes();
		for (int i = 0; i < array.Length; i++)
		{
			Type excludedType = array[i];
			if (type.Equals(excludedType))
			{
				return;
			}
		}
		// A new id gets a manager built around a one-item collection and the registry's current
		// flag. Later calls with the same id add to that manager and reuse the transformer it was
		// first built with.
		if (managers.ContainsKey(id))
		{
			CoordinateManager coordinateManager = managers[id];
			((CoordinateManager_NoCoordinateTransformation)coordinateManager).AddCoordinate(coordinate);
		}
		else
		{
			CoordinateManager coordinateManager2 = new CoordinateManager(new CoordinateCollection(coordinate), transformer);
			((CoordinateManager_NoCoordinateTransformation)coordinateManager2).UseEnabledAsCheck = useEnabledAsCheck;
			managers[id] = coordinateManager2;
		}
	}

	public void RemoveCoordinate2(uint id, ICoordinate coordinate)
	{
		// Unknown ids and null coordinates are ignored, and the manager stays in the dictionary
		// even if it becomes empty.
		if (coordinate != null && managers.ContainsKey(id))
		{
			CoordinateManager coordinateManager = managers[id];
			((CoordinateManager_NoCoordinateTransformation)coordinateManager).RemoveCoordinate(coordinate);
		}
	}

	public bool UseEnabledAsCheck
	{
		get
		{
			return useEnabledAsCheck;
		}
		set
		{
			// Assigning the value it already holds does nothing; a change is pushed into every
			// existing manager before the field is stored.
			if (value != useEnabledAsCheck)
			{
				foreach (CoordinateManager manager in managers.Values)
				{
					((CoordinateManager_NoCoordinateTransformation)manager).UseEnabledAsCheck = value;
				}
				useEnabledAsCheck = value;
			}
		}
	}

	/// <summary>
	/// Throws when id or componentType is zero, and returns false when the id is unknown.
	/// </summary>
	public bool HasAccurateComponents(uint id, CoordSystem coordSystem, CoordComponentType componentType)
	{
		if (id == 0)
		{
			throw new ArgumentNullException(XorCharTransform.Transform("TAAjAc9EG4zTTnWIoMJyNw==", 62019));
		}
		if (componentType == 0)
		{
			throw new ArgumentNullException(XorCharTransform.Transform("ICoJhWUxJ33oi3fpjVDlPABuRoyoKCfx1xC5xgZPH6Q=", 60172));
		}
		if (!managers.TryGetValue(id, out var manager))
		{
			return false;
		}
		ICoordinate position = manager.GetPosition(new CoordType(coordSystem, componentType), (Hashtable)null);
		if (position == null)
		{
			return false;
		}
		// A combined type is split into single components, and every one must be present with a
		// quality above 3000. For example, a north of 3500 with an east of exactly 3000 gives
		// false.
		foreach (CoordComponentType singleType in Component.SplitCombinedComponentType(componentType))
		{
			if (!position.HasComponent(singleType))
			{
				return false;
			}
			Component component = position.GetComponent(singleType);
			if ((int)component.CoordQuality <= 3000)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// This is the dictionary's live key view, so later additions show up in it, and changing the
	/// registry while enumerating it throws.
	/// </summary>
	public ICollection<uint> Ids => managers.Keys;

	public bool IsRegistered(uint id)
	{
		if (id == 0)
		{
			throw new ArgumentNullException(XorCharTransform.Transform("TAAjAc9EG4zTTnWIoMJyNw==", 62019));
		}
		return managers.ContainsKey(id);
	}

	public bool IsPositionEmpty(uint id, CoordSystem coordSystem)
	{
		if (id == 0)
		{
			throw new ArgumentNullException(XorCharTransform.Transform("TAAjAc9EG4zTTnWIoMJyNw==", 62019));
		}
		if (!managers.TryGetValue(id, out var manager))
		{
			return false;
		}
		// Returns true only when north is present together with east or elevation; a position with
		// only east and elevation gives false.
		ICoordinate position = manager.GetPosition(new CoordType(coordSystem, CoordComponentType.GridNorth | CoordComponentType.GridEast | CoordComponentType.GridElevation), (Hashtable)null);
		if (position == null)
		{
			return false;
		}
		if (!position.HasComponent(CoordComponentType.GridNorth))
		{
			return false;
		}
		if (position.HasComponent(CoordComponentType.GridEast))
		{
			return true;
		}
		if (position.HasComponent(CoordComponentType.GridElevation))
		{
			return true;
		}
		return false;
	}

	public bool HasPrimaryComponent(uint id, CoordSystem coordSystem)
	{
		if (id == 0)
		{
			throw new ArgumentNullException(XorCharTransform.Transform("TAAjAc9EG4zTTnWIoMJyNw==", 62019));
		}
		if (!managers.TryGetValue(id, out var manager))
		{
			return false;
		}
		ICoordinate position = manager.GetPosition(new CoordType(coordSystem, CoordComponentType.GridNorth), (Hashtable)null);
		if (position == null)
		{
			return false;
		}
		if (!position.HasComponent(CoordComponentType.GridNorth))
		{
			return false;
		}
		return true;
	}

	public bool HasSecondaryOnly(uint id, CoordSystem coordSystem)
	{
		if (id == 0)
		{
			throw new ArgumentNullException(XorCharTransform.Transform("TAAjAc9EG4zTTnWIoMJyNw==", 62019));
		}
		if (!managers.TryGetValue(id, out var manager))
		{
			return false;
		}
		// North is not checked here, so a point that has north as well as east also gives true.
		ICoordinate position = manager.GetPosition(new CoordType(coordSystem, CoordComponentType.GridEast | CoordComponentType.GridElevation), (Hashtable)null);
		if (position == null)
		{
			return false;
		}
		if (position.HasComponent(CoordComponentType.GridEast))
		{
			return true;
		}
		if (position.HasComponent(CoordComponentType.GridElevation))
		{
			return true;
		}
		return false;
	}

	public ICollection GetIdsWithComponent(CoordSystem coordSystem, CoordComponentType componentType)
	{
		ArrayList arrayList = new ArrayList();
		// Each key goes through HasAccurateComponents, so a componentType of zero throws instead
		// of producing an empty list.
		foreach (uint key in managers.Keys)
		{
			if (HasAccurateComponents(key, coordSystem, componentType))
			{
				arrayList.Add(key);
			}
		}
		return arrayList;
	}

	public ICoordinate GetCoordinate(uint id, CoordSystem coordSystem, CoordComponentType componentType)
	{
		// Unlike the other queries this does not reject id zero; an unknown id simply yields null.
		if (managers.TryGetValue(id, out var manager))
		{
			return manager.GetPosition(new CoordType(coordSystem, componentType), (Hashtable)null);
		}
		return null;
	}

	/// <summary>
	/// Tells whether a point may take the component: false when the registry holds a better one of
	/// that kind for the point.
	/// </summary>
	public bool SetComponent(uint id, CoordSystem coordSystem, Component component)
	{
		// An unknown id gives true. Otherwise the result is true when there is no best component
		// or its quality number is at least the candidate's; for example, best 2000 with candidate
		// 2500 gives false.
		if (!managers.TryGetValue(id, out var manager))
		{
			return true;
		}
		Component best = ((CoordinateManager_NoCoordinateTransformation)manager).GetBestComponent_NoCoordinateTransformation(coordSystem, component.ComponentType);
		return best == null || (int)best.CoordQuality >= (int)component.CoordQuality;
	}

	public bool TryGetQuality(uint id, CoordSystem coordSystem, CoordComponentType componentType, out CoordQuality quality)
	{
		// 9000 is what the caller receives whenever the method returns false.
		quality = (CoordQuality)9000;
		if (!managers.TryGetValue(id, out var manager))
		{
			return false;
		}
		// The manager's IgnoreFallback setting is saved, forced on for this single lookup and then
		// put back, so the manager keeps its earlier behaviour after the call.
		bool ignoreFallback = ((CoordinateManager_NoCoordinateTransformation)manager).IgnoreFallback;
		((CoordinateManager_NoCoordinateTransformation)manager).IgnoreFallback = true;
		ICoordinate position = manager.GetPosition(new CoordType(coordSystem, componentType), (Hashtable)null);
		((CoordinateManager_NoCoordinateTransformation)manager).IgnoreFallback = ignoreFallback;
		if (position == null)
		{
			return false;
		}
		if (!position.HasComponent(componentType))
		{
			return false;
		}
		EnabledStatus status = position.GetComponent(componentType).Enabled;
		// A component passes when its status is zero or Enabled; any other status makes the method
		// return false.
		if (status != 0 && status != EnabledStatus.Enabled)
		{
			return false;
		}
		quality = position.GetComponent(componentType).CoordQuality;
		return true;
	}

	public bool TryGetBestQuality(uint id, CoordSystem coordSystem, CoordComponentType componentType, out CoordQuality quality)
	{
		quality = (CoordQuality)9000;
		if (!managers.TryGetValue(id, out var manager))
		{
			return false;
		}
		// Reads the manager's best component directly and does not look at the component's enabled
		// status.
		Component component = ((CoordinateManager_NoCoordinateTransformation)manager).GetBestComponent_NoCoordinateTransformation(coordSystem, componentType);
		if (component == null)
		{
			return false;
		}
		quality = component.CoordQuality;
		return true;
	}

	/// <summary>
	/// Checks only north, east and elevation, in that order, and the quality must match exactly.
	/// With requireEnabled false only status zero passes; with it true only Enabled passes. A null
	/// coordinate gives an empty list.
	/// </summary>
	public static List<CoordComponentType> GetComponentTypesAtQuality(ICoordinate coordinate, CoordQuality quality, bool requireEnabled)
	{
		List<CoordComponentType> list = new List<CoordComponentType>();
		if (coordinate == null)
		{
			return list;
		}
		if (coordinate.HasComponent(CoordComponentType.GridNorth))
		{
			Component component = coordinate.GetComponent(CoordComponentType.GridNorth);
			if (((!requireEnabled && component.Enabled == 0) || (requireEnabled && component.Enabled == EnabledStatus.Enabled)) && component.CoordQuality == quality)
			{
				list.Add(CoordComponentType.GridNorth);
			}
		}
		if (coordinate.HasComponent(CoordComponentType.GridEast))
		{
			Component component2 = coordinate.GetComponent(CoordComponentType.GridEast);
			if (((!requireEnabled && component2.Enabled == 0) || (requireEnabled && component2.Enabled == EnabledStatus.Enabled)) && component2.CoordQuality == quality)
			{
				list.Add(CoordComponentType.GridEast);
			}
		}
		if (coordinate.HasComponent(CoordComponentType.GridElevation))
		{
			Component component3 = coordinate.GetComponent(CoordComponentType.GridElevation);
			if (((!requireEnabled && component3.Enabled == 0) || (requireEnabled && component3.Enabled == EnabledStatus.Enabled)) && component3.CoordQuality == quality)
			{
				list.Add(CoordComponentType.GridElevation);
			}
		}
		return list;
	}
}

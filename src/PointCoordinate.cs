/*
 * Adapts a geometry Point to the coordinate interface by reading its Position on each call rather
 * than storing values. The point's dimensionality decides which components it reports: 3D gives
 * horizontal, vertical and ellipsoidal, 2D gives only horizontal, and 1D gives vertical and
 * ellipsoidal. Component objects and value arrays are rebuilt on every request, always tagged with
 * the target system.
 */
using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Persistence;

internal class PointCoordinate : ICoordinate, System.ICloneable, IStorableObject
{
	private readonly Point m_point;
	public PointCoordinate(Point point) => m_point = point;
	public CoordComponentType[] CoordComponentTypes
	{
		get
		{
			// Types are added in the fixed order horizontal, vertical, ellipsoidal, so a 3D point
			// yields all three in that order.
			List<CoordComponentType> componentTypes = new List<CoordComponentType>();
			if (HasHorizontal)
				componentTypes.Add(CoordComponentType.Horizontal);
			if (HasElevation)
				componentTypes.Add(CoordComponentType.Vertical);
			if (HasEllipsHeight)
				componentTypes.Add(CoordComponentType.Ellipsoidal);
			return componentTypes.ToArray();
		}
	}
	public CoordComponentType CoordComponentTypesCombined
	{
		get
		{
			CoordComponentType[] componentTypes = CoordComponentTypes;
			// A position flagged as none of 1D, 2D or 3D gives an empty array and lands here.
			if (componentTypes == null || componentTypes.Length == 0)
				throw new System.Exception(XorCharTransform.Transform("", 62807));
			CoordComponentType combined = componentTypes[0];
			// The flags are OR-ed together, so a 2D point gives just Horizontal.
			for (int i = 1; i < componentTypes.Length; i++)
				combined |= componentTypes[i];
			return combined;
		}
	}
	public CoordSystem CoordSystem => CoordSystem.Target;
	public bool HasElevation
	{
		get
		{
			// Elevation exists for 3D and 1D positions; a 2D position has none.
			if (!m_point.Position.Is3D)
				return m_point.Position.Is1D;
			return true;
		}
	}
	public bool HasEllipsHeight
	{
		get
		{
			if (!m_point.Position.Is3D)
				return m_point.Position.Is1D;
			return true;
		}
	}
	public bool HasHorizontal
	{
		get
		{
			if (!m_point.Position.Is3D)
				return m_point.Position.Is2D;
			return true;
		}
	}
	public bool HasVertical => HasElevation;
	public bool Is1D => m_point.Position.Is1D;
	public bool Is2D => m_point.Position.Is2D;
	public bool Is3D => m_point.Position.Is3D;
	public string Name => m_point.Name;
	public Point3D Position => new Point3D(m_point.Position.X, m_point.Position.Y, m_point.Position.Z);
	public Component GetComponent(CoordComponentType cType)
	{
		Component component = null;
		switch (cType)
		{
			case CoordComponentType.Horizontal:
				// Y is passed before X, the same order GetPosition uses.
				component = new HorizontalComponent(m_point.Position.Y, m_point.Position.X, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
			case CoordComponentType.Vertical:
				component = new ElevationComponent(m_point.Position.Z, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
			case CoordComponentType.Ellipsoidal:
				component = new EllipsHeightComponent(m_point.Position.Z, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
		}
		// Any other component type returns null.
		return component;
	}
	public double[] GetPosition(params CoordComponentType[] cTypes)
	{
		List<double> values = new List<System.Double>();
		// Values follow the requested order without checking HasComponent, so (Horizontal,
		// Vertical) yields [Y, X, Z]; unlisted types add nothing.
		foreach (CoordComponentType cType in cTypes)
		{
			switch (cType)
			{
				case CoordComponentType.Horizontal:
					values.Add(m_point.Position.Y);
					values.Add(m_point.Position.X);
					break;
				case CoordComponentType.Vertical:
					values.Add(m_point.Position.Z);
					break;
				case CoordComponentType.Ellipsoidal:
					values.Add(m_point.Position.Z);
					break;
			}
		}
		return values.ToArray();
	}
	public bool HasComponent(CoordComponentType cType)
	{
		foreach (CoordComponentType componentType in CoordComponentTypes)
		{
			if (componentType == cType)
				return true;
		}
		return false;
	}
	/// <summary>
	/// Reading and writing both throw NotSupportedException.
	/// </summary>
	public void ReadBody(IPersistentComponentSource source)
	{
		throw new System.NotSupportedException();
	}
	public void WriteBody(IPersistentComponentSink sink)
	{
		throw new System.NotSupportedException();
	}
	/// <summary>
	/// The clone wraps the same m_point instance.
	/// </summary>
	public object Clone() => new PointCoordinate(m_point);
}

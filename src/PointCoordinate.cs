using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Persistence;

internal class PointCoordinate : ICoordinate, System.ICloneable, IStorableObject
{
	private readonly Point bci;
	public PointCoordinate(Point point) => bci = point;
	public CoordComponentType[] CoordComponentTypes
	{
		get
		{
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
			if (componentTypes == null || componentTypes.Length == 0)
				throw new System.Exception(XorCharTransform.Transform("", 62807));
			CoordComponentType combined = componentTypes[0];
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
			if (!bci.Position.Is3D)
				return bci.Position.Is1D;
			return true;
		}
	}
	public bool HasEllipsHeight
	{
		get
		{
			if (!bci.Position.Is3D)
				return bci.Position.Is1D;
			return true;
		}
	}
	public bool HasHorizontal
	{
		get
		{
			if (!bci.Position.Is3D)
				return bci.Position.Is2D;
			return true;
		}
	}
	public bool HasVertical => HasElevation;
	public bool Is1D => bci.Position.Is1D;
	public bool Is2D => bci.Position.Is2D;
	public bool Is3D => bci.Position.Is3D;
	public string Name => bci.Name;
	public Point3D Position => new Point3D(bci.Position.X, bci.Position.Y, bci.Position.Z);
	public Component GetComponent(CoordComponentType cType)
	{
		CoordComponentType componentType = cType;
		Component component = null;
		switch (componentType)
		{
			case CoordComponentType.Horizontal:
				var aa = bci.Position;
				component = new HorizontalComponent(aa.Y, aa.X, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
			case CoordComponentType.Vertical:
				var ab = bci.Position;
				component = new ElevationComponent(ab.Z, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
			case CoordComponentType.Ellipsoidal:
				var ac = bci.Position;
				component = new EllipsHeightComponent(ac.Z, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
		}
		return component;
	}
	public double[] GetPosition(params CoordComponentType[] cTypes)
	{
		List<double> values = new List<System.Double>();
		foreach (CoordComponentType cType in cTypes)
		{
			switch (cType)
			{
				case CoordComponentType.Horizontal:
					values.Add(bci.Position.Y);
					values.Add(bci.Position.X);
					break;
				case CoordComponentType.Vertical:
					values.Add(bci.Position.Z);
					break;
				case CoordComponentType.Ellipsoidal:
					values.Add(bci.Position.Z);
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
	public void ReadBody(IPersistentComponentSource source)
	{
		throw new System.NotSupportedException();
	}
	public void WriteBody(IPersistentComponentSink sink)
	{
		throw new System.NotSupportedException();
	}
	public object Clone() => new PointCoordinate(bci);
}

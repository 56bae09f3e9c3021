using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Persistence;

internal class PointCoordinate : ICoordinate, System.ICloneable, IStorableObject
{
	private readonly Point bci;
	public PointCoordinate(Point d) => bci = d;
	public CoordComponentType[] CoordComponentTypes
	{
		get
		{
			List<CoordComponentType> d = new List<CoordComponentType>();
			if (HasHorizontal)
				d.Add(CoordComponentType.Horizontal);
			if (HasElevation)
				d.Add(CoordComponentType.Vertical);
			if (HasEllipsHeight)
				d.Add(CoordComponentType.Ellipsoidal);
			return d.ToArray();
		}
	}
	public CoordComponentType CoordComponentTypesCombined
	{
		get
		{
			CoordComponentType[] d = CoordComponentTypes;
			if (d == null || d.Length == 0)
				throw new System.Exception(XorCharTransform.Transform("", 62807));
			CoordComponentType e = d[0];
			for (int i = 1; i < d.Length; i++)
				e |= d[i];
			return e;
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
		CoordComponentType e = cType;
		Component d = null;
		switch (e)
		{
			case CoordComponentType.Horizontal:
				var aa = bci.Position;
				d = new HorizontalComponent(aa.Y, aa.X, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
			case CoordComponentType.Vertical:
				var ab = bci.Position;
				d = new ElevationComponent(ab.Z, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
			case CoordComponentType.Ellipsoidal:
				var ac = bci.Position;
				d = new EllipsHeightComponent(ac.Z, CoordQuality.Errorneous, CoordSystem.Target, default(EnabledStatus));
				break;
		}
		return d;
	}
	public double[] GetPosition(params CoordComponentType[] cTypes)
	{
		List<double> d = new List<System.Double>();
		foreach (CoordComponentType cType in cTypes)
		{
			switch (cType)
			{
				case CoordComponentType.Horizontal:
					d.Add(bci.Position.Y);
					d.Add(bci.Position.X);
					break;
				case CoordComponentType.Vertical:
					d.Add(bci.Position.Z);
					break;
				case CoordComponentType.Ellipsoidal:
					d.Add(bci.Position.Z);
					break;
			}
		}
		return d.ToArray();
	}
	public bool HasComponent(CoordComponentType cType)
	{
		foreach (CoordComponentType e in CoordComponentTypes)
		{
			if (e == cType)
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

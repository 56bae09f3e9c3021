/*
 * Holds one library point, fixed at construction from a point or from x, y and z, and exposes it
 * both as the raw point and as coordinates.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Geometry;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLPoint3D : VCLViewableEntity, IVCLPoint3D
	{
		public Point3D ThePoint3D => point;

		public Point3D PoinViewableEntityt3D => point;

		private readonly Point3D point = default(Point3D);

		public VCLPoint3D(Point3D point3D)
		{
			point = point3D;
		}

		public VCLPoint3D(double x, double y, double z)
		{
			point = new Point3D(x, y, z);
		}

		public double X => point.X;

		public double Y => point.Y;

		public double Z => point.Z;
	}
}

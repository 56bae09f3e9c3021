/*
 * Wraps a Vector3D, exposing it unchanged alongside its Angle, which is read from the vector on
 * every access.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Geometry;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLVector3D : IVCLVector3D
	{
		private readonly Vector3D vector;

		public Vector3D Vector3D
		{
			get
			{
				return vector;
			}
		}

		public VCLVector3D(Vector3D vector3D)
		{
			vector = vector3D;
		}

		public double Angle
		{
			get
			{
				return vector.Angle;
			}
		}
	}
}

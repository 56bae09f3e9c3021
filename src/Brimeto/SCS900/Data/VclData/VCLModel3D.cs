/*
 * Adapts a library surface model to the framework's snap-in model interface, forwarding counts and
 * elevations and converting points between library and framework types. Methods that take a
 * framework point unwrap it by casting to VCLPoint3D, so points from other implementations are
 * refused or make the call throw.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Interfaces.SnapIn;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLModel3D : IVCLSnapIn, IVCLModel3D
	{
		private readonly Model3D model;

		internal Model3D Model3D => model;

		public string Name => model.Name;

		public int NumberOfVertices => model.NumberOfVertices;

		public int NumberOfTriangles => model.NumberOfTriangles;

		public double MaxElevation => model.MaxElevation;

		public double MinElevation => model.MinElevation;

		public VCLModel3D(Model3D model3D)
		{
			model = model3D;
		}

		public NLExtents Extents
		{
			get
			{
				// Failures while reading the limits are logged at error level and give null; on
				// success the Y range is passed to NLExtents before the X range.
				try
				{
					model.GetLimits(out var pointMin, out var pointMax);
					return new NLExtents(pointMin.Y, pointMax.Y, pointMin.X, pointMax.X);
				}
				catch (Exception ex)
				{
					ApplicationLoggerHolder.Logger.Log(LoggingLevels.ERROR, ex.Message);
					return null;
				}
			}
		}

		public bool PickSurface(IVCLPoint3D point, out IVCLPoint3D result)
		{
			result = null;
			// A point of another type gives false with result null; result is set only when the
			// surface is hit.
			if (!(point is VCLPoint3D vCLPoint3D))
			{
				return false;
			}
			Point3D apoint = vCLPoint3D.ThePoint3D;
			Point3D pointOnSurface = default(Point3D);
			bool found = model.PickSurface(apoint, out pointOnSurface);
			if (found)
			{
				result = new VCLPoint3D(pointOnSurface);
			}
			return found;
		}

		public void GetTriangleVertex(int iTriangle, byte corner, out int vertex, out IVCLPoint3D point)
		{
			model.GetTriangleVertex(iTriangle, corner, out vertex, out Point3D point3D);
			point = new VCLPoint3D(point3D);
		}

		public void GetTriangleAdjacent(int iTriangle, byte corner, out int iTriangleAdjacent1, out byte unused)
		{
			model.GetTriangleAdjacent(iTriangle, corner, out iTriangleAdjacent1, out unused);
		}

		public IVCLPoint3D CreatePoint(double x, double y, double z)
		{
			return new VCLPoint3D(x, y, z);
		}

		public IVCLPolyseg ComputeCrossSection(IVCLPoint3D point1, IVCLPoint3D point2)
		{
			// The two points become a one-line PolySeg, stationed before profiling; both must be
			// VCLPoint3D instances, and a null profile gives null.
			PolySeg polySeg = new PolySeg();
			Point3D[] array = new Point3D[2]
			{
				(point1 as VCLPoint3D).ThePoint3D,
				(point2 as VCLPoint3D).ThePoint3D
			};
			polySeg.Add(array);
			polySeg.ComputeStationing();
			PolySeg polySeg2 = model.Profile(polySeg, false);
			if (polySeg2 == null)
			{
				return null;
			}
			return new VCLPolySeg(polySeg2);
		}
	}
}

/*
 * Adapts a library polyseg to the framework interface: segments, nodes, offsets and point lookups
 * come back as new framework wrappers built on each call. Walking the segments starts at
 * FirstSegment and continues through Next, and inputs are unwrapped by casting to the concrete VCL
 * types.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Geometry.PolySeg.Node;
using Brimeto.Vce.Geometry.PolySeg.Segment;
using Brimeto.Vce.Interfaces.SnapIn;
using SegmentType = Brimeto.Vce.Geometry.PolySeg.Segment.Type;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLPolySeg : IVCLPolyseg, IVCLSnapIn
	{
		private readonly PolySeg polySeg;

		public VCLPolySeg(IPolyseg polySeg)
		{
			// The interface form is turned into a concrete PolySeg once, here, and every later
			// call uses that result.
			this.polySeg = polySeg.ComputePolySeg();
		}

		public VCLPolySeg(PolySeg polySeg)
		{
			this.polySeg = polySeg;
		}

		public IVCLSegment FirstSegment
		{
			get
			{
				if (polySeg.FirstSegment == null)
				{
					return null;
				}
				return CreateSegment(polySeg.FirstSegment);
			}
		}

		public IVCLSegment Next(IVCLSegment seg)
		{
			// Anything that is not a VCLSegment, including null, gives null.
			if (!(seg is VCLSegment vCLSegment))
			{
				return null;
			}
			Segment segment = polySeg.Next(vCLSegment.Segment);
			if (segment == null)
			{
				return null;
			}
			return CreateSegment(segment);
		}

		public int NumberOfNodes => polySeg.NumberOfNodes;

		/// <summary>
		/// An index with no node gives null; GetNode below behaves the same way.
		/// </summary>
		public IVCLNode this[int Index]
		{
			get
			{
				if (polySeg[Index] == null)
				{
					return null;
				}
				return new VCLNode(polySeg[Index]);
			}
		}

		public bool Offset(VCLSide lr, double offset, out IVCLPolyseg polyseg_new)
		{
			bool result = polySeg.Offset(SideConverter.ToGeometrySide(lr), offset, out PolySeg newPolySeg);
			polyseg_new = new VCLPolySeg(newPolySeg);
			return result;
		}

		public bool FindPointFromStation(double dSegmentStation, out IVCLSegment vclSegment, out double t, out IVCLPoint3D vclPointOnCL, out IVCLVector3D vclTangent)
		{
			vclSegment = null;
			vclPointOnCL = null;
			vclTangent = null;
			t = 0.0;
			// The wrappers are built whatever the result.
			bool result = polySeg.FindPointFromStation(dSegmentStation, out Segment segment, out t, out Point3D pointOnCL, out Vector3D tangent);
			vclSegment = new VCLSegment(segment);
			vclPointOnCL = new VCLPoint3D(pointOnCL);
			vclTangent = new VCLVector3D(tangent);
			return result;
		}

		public IVCLNode GetNode(int index)
		{
			if (polySeg[index] == null)
			{
				return null;
			}
			return new VCLNode(polySeg[index]);
		}

		public IVCLNode FirstNode
		{
			get
			{
				if (polySeg.FirstNode == null)
				{
					return null;
				}
				return new VCLNode(polySeg.FirstNode);
			}
		}

		public IVCLNode LastNode
		{
			get
			{
				if (polySeg.LastNode == null)
				{
					return null;
				}
				return new VCLNode(polySeg.LastNode);
			}
		}

		public IVCLPoint3D CreatePoint(double x, double y, double z)
		{
			return new VCLPoint3D(x, y, z);
		}

		public bool FindPointFromPoint(IVCLPoint3D point, out IVCLSegment segment, out double t, out IVCLPoint3D pol, out double station, out IVCLVector3D az, out double dist, out VCLSide lr)
		{
			// t, station and dist go straight into the library call as out arguments, so they hold
			// whatever it writes; only the wrapper outputs and lr keep their null and CENTER
			// defaults when it fails.
			bool result = false;
			segment = null;
			t = -9.99E+27;
			pol = null;
			station = -9.99E+27;
			az = null;
			dist = -9.99E+27;
			lr = VCLSide.CENTER;
			// point must be a VCLPoint3D; otherwise the cast gives null and reading its point
			// throws.
			result = polySeg.FindPointFromPoint((point as VCLPoint3D).ThePoint3D, out Segment seg, out t, out Point3D pol2, out station, out Vector3D az2, out dist, out Side lr2);
			if (result)
			{
				segment = new VCLSegment(seg);
				pol = new VCLPoint3D(pol2);
				az = new VCLVector3D(az2);
				lr = SideConverter.ToFrameworkSide(lr2);
			}
			return result;
		}

		private IVCLSegment CreateSegment(Segment seg)
		{
			// Only arcs and lines are built here, so FirstSegment and Next throw
			// NotSupportedException on any other segment type, while FindPointFromStation and
			// FindPointFromPoint wrap every type as a plain VCLSegment.
			switch (seg.Type)
			{
			case SegmentType.ARC:
				return new VCLArcSegment(seg as Arc);
			case SegmentType.LINE:
				return new VCLSegment(seg as Line);
			default:
				throw new NotSupportedException();
			}
		}

		public void Insert(IVCLNode Previous, IVCLNode NewNode)
		{
			// A null Previous inserts NewNode first; NewNode must be a VCLNode, or the cast yields null and accessing it throws.
			polySeg.Insert((Previous as VCLNode)?.Node, (NewNode as VCLNode).Node);
		}
	}
}

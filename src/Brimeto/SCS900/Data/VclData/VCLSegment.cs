/*
 * Wraps one polyseg segment, reporting its type as a framework enum along with its begin and end
 * points and stations.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Geometry.PolySeg.Segment;
using SegmentType = Brimeto.Vce.Geometry.PolySeg.Segment.Type;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLSegment : VCLViewableEntity, IVCLSegment
	{
		private readonly Segment segment;

		public Segment Segment => segment;

		public VCLType Type
		{
			get
			{
				SegmentType type = segment.Type;
				// Each library type maps to the framework value of the same name except
				// CUBIC_SPLINE, which becomes C_SPLINE; any other value falls back to NONE.
				switch (type)
				{
				case SegmentType.NONE:
					return VCLType.NONE;
				case SegmentType.ACSS:
					return VCLType.ACSS;
				case SegmentType.LINE:
					return VCLType.LINE;
				case SegmentType.ARC:
					return VCLType.ARC;
				case SegmentType.CLOTHOID:
					return VCLType.CLOTHOID;
				case SegmentType.PAR:
					return VCLType.PAR;
				case SegmentType.VERTICAL_CC:
					return VCLType.VERTICAL_CC;
				case SegmentType.CUBIC_SPLINE:
					return VCLType.C_SPLINE;
				default:
					return VCLType.NONE;
				}
			}
		}

		/// <summary>
		/// A new point wrapper is built on every read.
		/// </summary>
		public IVCLPoint3D BeginPoint => new VCLPoint3D(segment.BeginPoint);

		public IVCLPoint3D EndPoint => new VCLPoint3D(segment.EndPoint);

		public double BeginStation => segment.BeginStation;

		public double EndStation => segment.EndStation;

		public VCLSegment(Segment seg)
		{
			segment = seg;
		}
	}
}

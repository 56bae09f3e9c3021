/*
 * Wraps a polyseg node; the Index setter writes through to the wrapped node object, so anyone else
 * holding that node sees the change.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Geometry.PolySeg.Node;
using Brimeto.Vce.Geometry.PolySeg.Segment;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLNode : IVCLNode
	{
		private readonly Node node;

		public Node Node => node;

		public IVCLPoint3D Point => new VCLPoint3D(node.Point);

		public double Station => node.Station;

		public int Index
		{
			get
			{
				return node.Index;
			}
			set
			{
				node.Index = value;
			}
		}

		public VCLNode(Node node)
		{
			this.node = node;
		}
	}
}

/*
 * Presents one node of a manifested template, passing offset and elevation straight through and
 * wrapping its coordinate and virtual node anew on each read.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Corridor;
using Brimeto.Vce.Geometry.PolySeg;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLManifestedTemplateNode : IVCLManifestedTemplateNode
	{
		private IManifestedTemplateNode node;

		public double Offset => node.Offset;

		public double Elevation => node.Elevation;

		public IVCLPoint3D Coordinate => new VCLPoint3D(node.Coordinate);

		public IVCLVirtualTemplateNode VirtualNode
		{
			get
			{
				// A node without a virtual node yields null instead of a wrapper.
				if (node.VirtualNode == null)
				{
					return null;
				}
				return new VCLVirtualTemplateNode(node.VirtualNode);
			}
		}

		public VCLManifestedTemplateNode(IManifestedTemplateNode node)
		{
			this.node = node;
		}
	}
}

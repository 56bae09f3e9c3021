/*
 * Adapts an IVirtualTemplateNode to the IVCL interface, exposing only its template label, read
 * from the node on each access.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Corridor;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLVirtualTemplateNode : IVCLVirtualTemplateNode
	{
		private IVirtualTemplateNode node;

		public VCLVirtualTemplateNode(IVirtualTemplateNode node)
		{
			this.node = node;
		}

		public string TemplateLabel
		{
			get
			{
				return node.TemplateLabel;
			}
		}
	}
}

/*
 * Wraps a manifested template segment, exposing each of its two end nodes as a new node wrapper,
 * or null where that node is absent, along with its level test.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Corridor;
using Brimeto.Vce.Geometry.PolySeg;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLManifestedTemplateSegment : IVCLManifestedTemplateSegment
	{
		private readonly IManifestedTemplateSegment segment;

		public IVCLManifestedTemplateNode Node1
		{
			get
			{
				if (segment.Node1 == null)
				{
					return null;
				}
				return new VCLManifestedTemplateNode(segment.Node1);
			}
		}

		public IVCLManifestedTemplateNode Node2
		{
			get
			{
				if (segment.Node2 == null)
				{
					return null;
				}
				return new VCLManifestedTemplateNode(segment.Node2);
			}
		}

		public VCLManifestedTemplateSegment(IManifestedTemplateSegment seg)
		{
			segment = seg;
		}

		public bool IsMemberOfLevel(int id)
		{
			// The id is cast to uint; in the default unchecked context -1 becomes 4294967295.
			return segment.IsMemberOfLevel((uint)id);
		}
	}
}

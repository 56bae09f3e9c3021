/*
 * Wraps a manifested template so its segments and center are exposed as framework types.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Corridor;
using Brimeto.Vce.Geometry.PolySeg;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLIntermediateManifestedTemplate : IVCLManifestedTemplate
	{
		private readonly IManifestedTemplate template;

		public IEnumerable<IVCLManifestedTemplateSegment> Segments
		{
			get
			{
				// A fresh list of new segment wrappers is built on every read, so each caller gets
				// its own snapshot that later reads don't share.
				List<IVCLManifestedTemplateSegment> list = new List<IVCLManifestedTemplateSegment>();
				foreach (IManifestedTemplateSegment segment in template.Segments)
				{
					list.Add(new VCLManifestedTemplateSegment(segment));
				}
				return list;
			}
		}

		public IVCLPoint3D Center => new VCLPoint3D(template.Center);

		public VCLIntermediateManifestedTemplate(IManifestedTemplate template)
		{
			this.template = template;
		}
	}
}

/*
 * Wraps a corridor template, as returned by VCLCorridor's first and last template properties,
 * exposing its station distance and its manifested template.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Corridor;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLTemplateBase : IVCLTemplateBase
	{
		private readonly TemplateBase templateBase;

		public IVCLManifestedTemplate ManifestedTemplate
		{
			get
			{
				// A template with no manifested template gives null.
				if (templateBase.ManifestedTemplate == null)
				{
					return null;
				}
				return new VCLIntermediateManifestedTemplate(templateBase.ManifestedTemplate);
			}
		}

		public double StationDistance => templateBase.StationDistance;

		public VCLTemplateBase(TemplateBase templateBase)
		{
			this.templateBase = templateBase;
		}
	}
}

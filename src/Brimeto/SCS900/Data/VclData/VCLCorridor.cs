/*
 * Adapts a library corridor to the framework's corridor interface, reusing the 3D-model adapter
 * for its first surface. Each property reads the corridor afresh and builds a new wrapper on every
 * call, returning null where the underlying object is missing, so two reads never give the same
 * wrapper object.
 */
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Corridor;
using Brimeto.Vce.Interfaces.COGO;

using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Gem;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLCorridor : VCLModel3D, IVCLCorridor, IVCLModel3D
	{
		private readonly Corridor corridor;

		public IVCLWorldView Site
		{
			get
			{
				if (!(corridor.GetSite() is WorldView worldViewObject))
				{
					return null;
				}
				return new VCLWorldView(worldViewObject);
			}
		}

		/// <summary>
		/// The base adapter is bound to surface 0 here, so Name, extents and picking inherited from
		/// VCLModel3D all act on that surface, as ActiveLevelId does.
		/// </summary>
		public VCLCorridor(Corridor corridor)
			: base(corridor.GetCorridorSurfaces()[0])
		{
			this.corridor = corridor;
		}

		public int HorizontalAlignmentSerialNumber
		{
			get
			{
				// Any exception while reading or converting the serial number yields -1.
				try
				{
					return (int)corridor.HorizontalAlignmentSerialNumber;
				}
				catch
				{
					return -1;
				}
			}
		}

		public IVCLTemplateBase LastTemplate
		{
			get
			{
				if (corridor.LastTemplate == null)
				{
					return null;
				}
				return new VCLTemplateBase(corridor.LastTemplate);
			}
		}

		public IVCLTemplateBase FirstTemplate
		{
			get
			{
				if (corridor.FirstTemplate == null)
				{
					return null;
				}
				return new VCLTemplateBase(corridor.FirstTemplate);
			}
		}

		public int ActiveLevelId
		{
			get
			{
				return (int)corridor.GetCorridorSurfaces()[0].ActiveLevelId;
			}
		}

		public IVCLManifestedTemplate ManifestedTemplate(double station)
		{
			IManifestedTemplate manifestedTemplate = corridor.ManifestedRawData(station).ManifestedTemplate;
			if (manifestedTemplate == null)
			{
				return null;
			}
			return new VCLIntermediateManifestedTemplate(manifestedTemplate);
		}
	}
}

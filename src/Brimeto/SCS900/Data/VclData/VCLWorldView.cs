/*
 * Wraps a corridor's site view, letting callers reach its hosting project and remove an object by
 * serial number.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Core.Components;

namespace Brimeto.SCS900.Data.VclData
{
	public class VCLWorldView : IVCLWorldView
	{
		private readonly WorldView worldView;

		public VCLWorldView(WorldView worldview)
		{
			worldView = worldview;
		}

		public IVCLProject HostingProject
		{
			get
			{
				// No hosting project gives null instead of a wrapper.
				if (worldView.HostingProject == null)
				{
					return null;
				}
				return new VCLProject(worldView.HostingProject as Project);
			}
		}

		public void Remove(uint serialNumber)
		{
			worldView.Remove(serialNumber);
		}
	}
}

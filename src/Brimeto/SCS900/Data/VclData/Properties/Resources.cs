/*
 * Creates one ResourceManager for this assembly's embedded resources the first time it is asked
 * for, then reuses it, and keeps a culture setting that callers can override.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Brimeto.SCS900.Data.VclData.Properties
{
	[DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		/// <summary>
		/// Null until Culture is assigned, since static reference fields start as null.
		/// </summary>
		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager Manager
		{
			get
			{
				// The manager is built only on the first read; every later read returns the cached
				// instance.
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager resourceManager = new ResourceManager("Brimeto.SCS900.Data.VclData.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = resourceManager;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}
	}
}

/*
 * Supplies text for this assembly from one lazily created ResourceManager that reads resources
 * under a fixed base name from the AssemblyContext assembly. GetResourceText looks up a key for
 * the current UI culture and never returns null.
 */
namespace Brimeto.Vce.Data.DC
{
    using System.Reflection;
    using System.Resources;
    using System.Runtime.CompilerServices;

    internal sealed class AssemblyContext
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private AssemblyContext()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager(ResourceBaseName, typeof(AssemblyContext).Assembly);
                }
                return resourceMan;
            }
        }

        private static string ResourceBaseName
        {
            get { return "Brimeto.SCS900.Data.VclData"; }
        }

        public static string GetResourceText(string messageKey)
        {
            string localized = ResourceManager.GetString(messageKey, System.Globalization.CultureInfo.CurrentUICulture);
            // A missing key yields the key joined to the base name, so a key such as "ABC" gives
            // "ABC.Brimeto.SCS900.Data.VclData" and an untranslated message can still be spotted.
            if (localized == null)
            {
                localized = string.Format("{0}.{1}", messageKey, ResourceBaseName);            }
            return localized;
        }

	}

}

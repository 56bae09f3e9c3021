using System;
using System.Runtime.InteropServices;

namespace Brimeto.Vce.Data.DC
{
    public static class TypeGuidExt
    {
        /// <summary>
        /// Find and return GuidAttribute from Type.
        /// </summary>
        /// <param name="t">The Type to search attribute info From.</param>
        /// <returns>If no GuidAttrubute is found, will return Guid.Empty</returns>
        public static Guid GetGUID(this Type t)
        {
            Object[] attributes = t.GetCustomAttributes(false);

            Guid guid = Guid.Empty;

            for (int i = 0; i < attributes.Length; i++)
            {
                if (attributes[i] is GuidAttribute)
                {
                    GuidAttribute guidattrib = (GuidAttribute)attributes[i];
                    guid = new Guid(guidattrib.Value);
                    return guid;
                }
            }

            return guid;
        }

    }

}

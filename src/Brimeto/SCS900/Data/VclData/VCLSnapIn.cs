/*
 * Wraps an ISnapIn as an IVCLSnapIn, keeping it in a field fixed at construction.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Interfaces.SnapIn;

namespace Brimeto.SCS900.Data.VclData
{
    public class VCLSnapIn : IVCLSnapIn
    {
        private readonly ISnapIn snapIn;

        public VCLSnapIn(ISnapIn snapIn)
        {
            this.snapIn = snapIn;
        }
    }
}

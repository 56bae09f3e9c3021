/*
 * Adapts an IPoint to the IVCLPoint and IVCLSnapIn interfaces, forwarding each property read to
 * the wrapped point instead of caching values.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Interfaces.Point;

namespace Brimeto.SCS900.Data.VclData
{
    public class VCLPoint : IVCLSnapIn, IVCLPoint
    {
        private readonly IPoint point;

        public VCLPoint(IPoint point)
        {
            this.point = point;
        }

        // Properties
        public string PointID
        {
            get
            {
                return this.point.PointID;
            }
        }

        public IVCLPoint3D Position
        {
            get
            {
                // Every read builds a new VCLPoint3D around the point's current Position, so
                // repeated reads return distinct objects.
                return new VCLPoint3D(this.point.Position);
            }
        }
    }
}

namespace Brimeto.SCS900.Data.VclData
{
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.Vce.Core.Components;
    using Brimeto.Vce.Geometry.PolySeg.Segment;

    /// <summary>
    /// Concrete implementation of <c>VCLArcSegment</c>
    /// </summary>
    /// <LastReviewDate>
    /// Never
    /// </LastReviewDate>
    public class VCLArcSegment : VCLSegment, IVCLArcSegment
    {
        /// <summary>
        /// Private variable holding the Arc
        /// </summary>        
        private readonly Arc myArc;

        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="arc">Arc instance</param>
        /// <LastReviewDate>
        /// Never
        /// </LastReviewDate>
        public VCLArcSegment(Brimeto.Vce.Geometry.PolySeg.Segment.Arc arc)
            : base(arc)
        {
            this.myArc = arc;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Segment Side
        /// </summary>
        /// <LastReviewDate>
        /// Never
        /// </LastReviewDate>
        public VCLSide Side
        {
            get { return SideConverter.ToFrameworkSide(((Brimeto.Vce.Geometry.PolySeg.Segment.Segment)this.myArc).Side); }
        }

        /// <summary>
        /// Get the arc radius Point3D
        /// </summary>
        /// <LastReviewDate>
        /// Never
        /// </LastReviewDate>
        public IVCLPoint3D RadiusPoint
        {
            get { return new VCLPoint3D(this.myArc.RadiusPoint); }
        }
        #endregion
    }
}

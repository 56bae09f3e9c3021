// Stand-in for the office program's snap-in interfaces (Brimeto.Vce.Interfaces.SnapIn). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Collections;
using System.Drawing;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Graphics;
using PolySeg = Brimeto.Vce.Geometry.PolySeg.PolySeg;

namespace Brimeto.Vce.Interfaces.SnapIn
{
    public interface IMemberManagement : IEnumerable
    {
    }

    public interface ICollectionOfEntities
    {
    }

    public interface ISnapIn
    {
    }

    public interface IName
    {
        string Name { get; }
    }

    public interface IPolyseg
    {
        PolySeg ComputePolySeg();
    }

    public interface IHorizontalPolyseg
    {
        PolySeg ComputePolySeg();
    }

    public interface IVerticalPolyseg
    {
        PolySeg ComputeVerticalPolySeg();
    }

    public interface IViewMember
    {
        bool Visible { get; }

        /// <summary>Color.Empty when the item takes the colour of its layer.</summary>
        Color Color { get; }

        /// <summary>The serial number of the item's layer.</summary>
        uint Layer { get; }
    }

    public interface ILinearViewMember
    {
        int Weight { get; }
    }

    /// <summary>An item that draws itself through the bag callbacks.</summary>
    public interface IRepresentGraphically
    {
        void Refresh(IBagControl bag, IRenderingFilter filter, IBlockRenderingContext blockContext);
    }

    /// <summary>A container that is a view site of its own (its members are not walked as part of the parent view).</summary>
    public interface IViewSite
    {
    }

    public interface IRenderingFilter
    {
        /// <summary>The overrides of the given layer, null when there are none.</summary>
        OverrideByLayer GetLayerOverride(uint layer);
    }

    public interface IBlockRenderingContext
    {
    }
}

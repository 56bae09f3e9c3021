/*
 * Builds a cross section from a given list of corridor elements while keeping a separate base
 * cross section for polylines and extents. The merged section takes its station, location, azimuth
 * and plane from that base. Base polylines and the base extent come from the base section when one
 * is set, and otherwise fall back to this section. The full extent combines this section's own
 * extent with the base section's extent.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;

internal class MergedXSection : CrossSection, IGCXSection
{
    private CrossSection baseXSection = null; // Corridor base XSection

    public override IEnumerable<IGCPolyline> GetBasePolylines(uint segType)
    {
        // Polylines come from the Corridor base XSection when there is one, else from this XSection.
        if (this.baseXSection == null)
        {
            foreach (CorridorSection element in this.Elements)
            {
                yield return element;
            }
        }
        else
        {
            foreach (CorridorSection element in this.baseXSection.Elements)
            {
                yield return element;
            }
        }
    }

    /// <summary>
    /// Station, location, plan azimuth and section plane are copied from baseXS, so the merged
    /// section sits where the base does, while tel is passed on as its own element list.
    /// </summary>
    public MergedXSection(VclDocument document, CrossSection baseXS, List<CorridorSection> tel)
        : base(document, baseXS.Station, baseXS.StationLoc, baseXS.PlanAzimuth, baseXS.XSectionPlane, tel)
    {
        this.baseXSection = baseXS;
    }

    public override NLExtents GetXSectionExtent()
    {
        return base.GetXSectionExtent();
    }

    public override NLExtents GetBaseXSectionExtent()
    {
        if (this.baseXSection != null)
        {
            return this.baseXSection.GetXSectionExtent();
        }
        else
        {
            return base.GetBaseXSectionExtent();
        }
    }

    public override NLExtents GetFullXSectionExtents()
    {
        // Starts from this section's own extent and, when a base section exists, unions in the
        // base extent.
        NLExtents extents = base.GetXSectionExtent();

        if (this.baseXSection != null)
        {
            extents.UnionExtents(this.baseXSection.GetXSectionExtent());
        }

        return extents;
    }
}

/*
 * Holds a list of cross sections and gives indexed access that returns null when the index is out
 * of range.
 */
using System.Collections.Generic;

internal class SectionCollection
{
    private List<CrossSection> sequencedList;

    public List<CrossSection> Sections
    {
        get { return this.sequencedList; }
        private set { this.sequencedList = value; }
    }

    public int SectionCount
    {
        get { return this.Sections.Count; }
    }

    public CrossSection GetSection(int xSectionIndex)
    {
        // Index 3 in a three-section list, or any negative index, gives null instead of an
        // exception.
        if (xSectionIndex < 0 || xSectionIndex >= this.SectionCount)
        {
            return null;
        }

        return this.Sections[xSectionIndex];
    }

    public SectionCollection(List<CrossSection> xsecTemplatelist)
    {
        // Keeps the caller's list itself, so later changes to it show through Sections.
        this.Sections = xsecTemplatelist;
    }
}

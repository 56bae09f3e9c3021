// Stand-in for the office program's utility interfaces (Brimeto.Vce.Interfaces.Utility). Not the real one:
// only the members that the project's code uses, written from its callers.
using System;
using Brimeto.Vce.Utility;

namespace Brimeto.Vce.Interfaces.Utility
{
    /// <summary>A utility line or node that an inspection is made on.</summary>
    public interface IPipingGeometry
    {
        Guid Guid { get; }

        UtilityNetwork UtilityNetwork { get; }
    }

    /// <summary>Where on a pipe or node an elevation is measured.</summary>
    public enum InspectionMeasuredLocation
    {
        Invert,
        Flowline,
        Crown,
        FacilityReferencePoint,
        HeadwallSite,
        ManholeSite,
    }

    public enum EndElevationType
    {
        Position,
    }
}

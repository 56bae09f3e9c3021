/*
 * Presents a UtilityNode as a point. Identifiers, node and network types with their display
 * labels, elevations and orientation are read live from the wrapped node. The constructor wraps
 * each of the node's inspection criteria in a NodeCriterion once, and InspectionCollection returns
 * those sorted by Order. AllInspectionCollections builds and caches a map from Guid to name, drawn
 * from the site improvement's inspection criteria. XYTolerance rescans the node's criteria for a
 * horizontal tolerance on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.Interfaces.Construction;
using Brimeto.Vce.Interfaces.SnapIn;
using Brimeto.Vce.Utility;

internal class UtilityNodePoint : ShapePoint, IGCUtilityNodePoint, IGCUtilityObject
{
    private UtilityNode node;
    /// <summary>
    /// Filled once in the constructor in container order; sorting happens only on read.
    /// </summary>
    private List<IGCInspectionDesignCriterion> criteria = new List<IGCInspectionDesignCriterion>();
    /// <summary>
    /// Cache behind AllInspectionCollections; callers receive this same dictionary instance.
    /// </summary>
    private Dictionary<Guid, NLSmartString> inspectionCollections = new Dictionary<Guid, NLSmartString>();

    public Guid ProjectGuid => node.UtilityNetwork.Guid;

    public Guid ObjectGuid => node.Guid;

    /// <summary>
    /// Maps node types one to one, except that MaintenanceHole becomes Manhole. Any unmatched type
    /// becomes Unknown.
    /// </summary>
    public SupportedUtilityNodeType NodeType
    {
        get
        {
            switch (node.NodeType)
            {
                case UtilityNodeType.Fitting:
                    return SupportedUtilityNodeType.Fitting;

                case UtilityNodeType.Headwall:
                    return SupportedUtilityNodeType.Headwall;

                case UtilityNodeType.MaintenanceHole:
                    return SupportedUtilityNodeType.Manhole;

                case UtilityNodeType.MaintenanceHoleEccentric:
                    return SupportedUtilityNodeType.ManholeEccentric;

                case UtilityNodeType.JunctionBox:
                    return SupportedUtilityNodeType.JunctionBox;

                default:
                    return SupportedUtilityNodeType.Unknown;
            }
        }
    }

    public SupportedNetworkType NetworkType => NetworkTypeConverter.ConvertNetworkType(node.NetworkType);

    /// <summary>
    /// Uses the same cases as NodeType, so the label matches the reported type; unmatched types get
    /// the unsupported label.
    /// </summary>
    public NLSmartString DisplayObjectTypeString
    {
        get
        {
            switch (node.NodeType)
            {
                case UtilityNodeType.Fitting:
                    return SCS900Strings.Lbl_UtilityFitting;

                case UtilityNodeType.Headwall:
                    return SCS900Strings.Lbl_UtilityHeadwall;

                case UtilityNodeType.MaintenanceHole:
                    return SCS900Strings.Lbl_UtilityManhole;

                case UtilityNodeType.MaintenanceHoleEccentric:
                    return SCS900Strings.Lbl_UtilityManholeEccentric;

                case UtilityNodeType.JunctionBox:
                    return SCS900Strings.Lbl_UtilityJunctionBox;

                default:
                    return SCS900Strings.Lbl_UtilityUnsupportedType;
            }
        }
    }

    public string NetworkName => node.UtilityNetwork.Name;

    /// <summary>
    /// Unlike NetworkType, an unmatched network type here gets the unsupported-type label instead
    /// of an Unknown value.
    /// </summary>
    public NLSmartString NetworkTypeString
    {
        get
        {
            switch (node.NetworkType)
            {
                case UtilityNetworkType.Cable:
                    return SCS900Strings.Lbl_UtilityNetworkCable;

                case UtilityNetworkType.Gravity:
                    return SCS900Strings.Lbl_UtilityNetworkGravity;

                case UtilityNetworkType.Pressurized:
                    return SCS900Strings.Lbl_UtilityNetworkPressurized;

                default:
                    return SCS900Strings.Lbl_UtilityUnsupportedType;
            }
        }
    }

    public Guid InspectionCollectionGuid
    {
        get
        {
            if (node.InspectionCriteria != null)
            {
                return node.InspectionCriteria.Guid;
            }

            return Guid.Empty;
        }
    }

    public IEnumerable<IGCInspectionDesignCriterion> InspectionCollection
    {
        get
        {
            // The static selector is created on first use and then shared by every instance.
            if (orderSelector == null)
            {
                orderSelector = GetOrder;
            }

            // OrderBy is stable, so criteria with equal Order keep their constructor order. ToList
            // hands each caller a new list.
            return criteria.OrderBy(orderSelector).ToList();
        }
    }

    public Dictionary<Guid, NLSmartString> AllInspectionCollections
    {
        get
        {
            // A non-empty map counts as already built. If no collection qualified, the map stays
            // empty and the site improvement is queried again on the next read.
            if (inspectionCollections.Count > 0)
            {
                return inspectionCollections;
            }

            UtilityBase siteImprovement = node.SiteImprovement;
            List<ISnapIn> snapIns = siteImprovement.GetInspectionCriteria();
            if (snapIns.Count > 0)
            {
                foreach (ISnapIn snapIn in snapIns)
                {
                    var collection = snapIn as InspectionCriteriaCollection;
                    // Keeps only entries whose property type is CollectionGuid. When a Guid
                    // repeats, the first name seen is kept.
                    if (collection != null
                        && collection.PropertyType == InspectionPropertyType.CollectionGuid
                        && !inspectionCollections.ContainsKey(collection.Guid))
                    {
                        inspectionCollections.Add(collection.Guid, NLSmartString.FromFixedText(collection.Name));
                    }
                }
            }

            return inspectionCollections;
        }
    }

    public uint MaterialProperties => node.MaterialProperties;

    public uint SiteImprovement => node.SiteImprovement.SerialNumber;

    public double? XYTolerance
    {
        get
        {
            // Returned unchanged when no criterion qualifies.
            double tolerance = -9.99E+27;

            if (node.InspectionCriteria != null)
            {
                foreach (InspectionCriteria criterion in (EntityContainerAsList)node.InspectionCriteria)
                {
                    // Zero and NaN tolerances count as unset, and the last qualifying criterion
                    // wins. For example, horizontal tolerances 0.02, NaN and 0.05 give 0.05.
                    if (criterion.NodeProperty == UtilityNodeProperty.HorizontalPosition
                        && !double.IsNaN(criterion.Tolerance)
                        && criterion.Tolerance != 0.0)
                    {
                        tolerance = criterion.Tolerance;
                    }
                }
            }

            return tolerance;
        }
    }

    public double InvertElevation => node.FloorElevation;

    public double RimElevation => node.RimElevation;

    public double Orientation => node.Orientation;

    public UtilityNodePoint(VclDocument document, double x, double y, double z, string name, string description, UtilityNode utilityNode)
        : base(document, x, y, z, name, description)
    {
        node = utilityNode;
        if (utilityNode.InspectionCriteria != null)
        {
            // Each criterion becomes a NodeCriterion bound to this node. Both casts throw
            // InvalidCastException if the objects are not of those types.
            foreach (InspectionCriteria criterion in (EntityContainerAsList)utilityNode.InspectionCriteria)
            {
                CriterionBase designCriterion = new NodeCriterion(criterion, utilityNode);
                criteria.Add((IGCInspectionDesignCriterion)designCriterion);
            }
        }
    }

    /// <summary>
    /// Sort key for InspectionCollection.
    /// </summary>
    private static int GetOrder(IGCInspectionDesignCriterion criterion) => criterion.Order;


    /// <summary>
    /// Static, so the delegate assigned on first use is shared across all instances.
    /// </summary>
    static Func<IGCInspectionDesignCriterion, int> orderSelector;
}

/*
 * Evaluates one inspection criterion against one utility node. CriterionBase holds the criteria
 * record and serves its order, identifier, question text and serial number, along with a pass/fail
 * flag that callers set. NodeCriterion's ComputePropertyValue reads the node property the criteria
 * names, either from the node itself or from the material found in the project's site improvement
 * material collection, and wraps it with the criterion's tolerance as a DesignValue. A null result
 * means the property does not apply to that node type. AdjustElevation decides whether a measured
 * elevation can be compared against that property.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.ForeignCad;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Construction;
using Brimeto.Vce.Utility;
using Brimeto.SCS900.Data.VclData;

/// <summary>
/// Base for criteria that produce a design value to inspect against; subclasses decide which
/// properties apply and how measured elevations are treated.
/// </summary>
abstract internal class CriterionBase : IGCInspectionDesignCriterion
{
    /// <summary>
    /// Plain stored flag, false until a caller sets it; nothing in this class computes it.
    /// </summary>
    public bool PassedInspection { get { return this.m_passedInspection; } set { this.m_passedInspection = value; } }

    /// <summary>
    /// Read from the criteria on every access rather than cached, so it follows any change to the
    /// underlying record.
    /// </summary>
    public int Order { get { return this.Criteria.Order; } }

    public Guid CriteriaGuid
    {
        get { return this.Criteria.Guid; }
    }

    public NLSmartString CriteriaQuestion
    {
        // A new fixed-text smart string is built from the question on each get.
        get { return NLSmartString.FromFixedText(this.Criteria.Question); }
    }

    public uint SerialNumber
    {
        get { return Criteria.SerialNumber; }
    }

    /// <summary>
    /// Shared with subclasses and assigned only by the constructor; every delegating property above
    /// dereferences it.
    /// </summary>
    protected Brimeto.Vce.Utility.InspectionCriteria Criteria;

    private bool m_passedInspection = false;

    public CriterionBase(Brimeto.Vce.Utility.InspectionCriteria criteria)
    {
        this.Criteria = criteria;
    }

    /// <summary>
    /// Subclasses return null when the criterion's property has no meaning for the item being
    /// inspected.
    /// </summary>
    public abstract DesignValue? ComputePropertyValue(NLLocation designLoc);

    /// <summary>
    /// Returns the elevation to compare against the design value, or null when the measurement
    /// cannot be used for this criterion.
    /// </summary>
    public abstract double? AdjustElevation(DesignValue designValue, DesignValueSubTypes measurementType, double? elevation);
}

internal class NodeCriterion : CriterionBase
{
    /// <summary>
    /// Assigned once in the constructor; the private setter keeps subclasses from replacing it.
    /// </summary>
    protected UtilityNode Node { get; private set; }

    public NodeCriterion(InspectionCriteria criteria, UtilityNode node)
        : base(criteria)
    {
        this.Node = node;
    }

    /// <summary>
    /// A null elevation always gives null. Rim elevation passes the value through for any
    /// measurement type, while floor elevation passes it only for invert measurements. For example,
    /// a floor criterion measured as DseRim yields null, and any other node property also yields
    /// null.
    /// </summary>
    public override double? AdjustElevation(DesignValue designValue, DesignValueSubTypes measurementType, double? elevation)
    {
        if (!elevation.HasValue)
            return null;

        switch (this.Criteria.NodeProperty)
        {
            case UtilityNodeProperty.NodeRimElevation:
                {
                    return elevation;
                }
            case UtilityNodeProperty.NodeFloorElevation:
                {
                    if (measurementType == DesignValueSubTypes.DseInvert)
                    {
                        return elevation;
                    }
                    return null;
                }
            default:
                {
                    return null;
                }
        }
    }

    public override DesignValue? ComputePropertyValue(NLLocation designLoc)
    {
        // Fetched at the start of every call, including for properties such as name or color that
        // never use it.
        SiteImprovementMaterialCollection materials = TakeoffSettings.ProvideSiteImprovementMaterialCollection(this.Node.MyProject());
        switch (this.Criteria.NodeProperty)
        {
            case UtilityNodeProperty.NodeHorizontalControl:
                {
                    // Point0.Y goes in the first, north, argument and X in the second, east,
                    // following the NE order in the factory name.
                    return DesignValue.CreateNEValue(this.Node.Point0.Y, this.Node.Point0.X,
                        designLoc, this.Criteria.Tolerance);
                }
            case UtilityNodeProperty.NodeFloorElevation:
                {
                    return DesignValue.CreateElevationValue(DesignValueSubTypes.DseInvert,
                        this.Node.FloorElevation, designLoc, this.Criteria.Tolerance);
                }
            case UtilityNodeProperty.NodeRimElevation:
                {
                    // Only rectangular, rounded and transition nodes carry a rim value; connectors
                    // and other types give null.
                    if (this.Node.NodeType == UtilityNodeType.Rectangular ||
                        this.Node.NodeType == UtilityNodeType.Rounded ||
                        this.Node.NodeType == UtilityNodeType.Transition)
                    {
                        return DesignValue.CreateElevationValue(DesignValueSubTypes.DseRim,
                            this.Node.RimElevation, designLoc, this.Criteria.Tolerance);
                    }
                    return null;
                }
            case UtilityNodeProperty.NodeCenterDistance:
                {
                    if (this.Node.NodeType == UtilityNodeType.Rounded)
                    {
                        // The direct cast relies on a rounded node's material being a
                        // ManholeSiteI; any other material type makes it throw
                        // InvalidCastException.
                        ManholeSiteI manhole = (ManholeSiteI)materials.Lookup(this.Node.MaterialProperties);
                        return DesignValue.CreateDistanceValue(DesignValueSubTypes.DseInvert, manhole.CenterDistance,
                            this.Criteria.Tolerance);
                    }
                    else if (this.Node.NodeType == UtilityNodeType.Transition)
                    {
                        JunctionBox box = (JunctionBox)materials.Lookup(this.Node.MaterialProperties);
                        // A box with a center entrance has no offset to inspect, so the criterion
                        // does not apply.
                        if (box.CenterEntrance)
                            return null;
                        return DesignValue.CreateDistanceValue(DesignValueSubTypes.DseInvert,
                            box.CenterDistance, this.Criteria.Tolerance);
                    }
                    return null;
                }
            case UtilityNodeProperty.NodeThickness:
                {
                    if (this.Node.NodeType == UtilityNodeType.Rectangular ||
                        this.Node.NodeType == UtilityNodeType.Rounded)
                    {
                        ManholeSiteI manhole = (ManholeSiteI)materials.Lookup(this.Node.MaterialProperties);
                        return DesignValue.CreateDistanceValue(manhole.Thickness, this.Criteria.Tolerance);
                    }
                    else if (this.Node.NodeType == UtilityNodeType.Transition)
                    {
                        JunctionBox box = (JunctionBox)materials.Lookup(this.Node.MaterialProperties);
                        return DesignValue.CreateDistanceValue(box.Thickness, this.Criteria.Tolerance);
                    }
                    return null;
                }
            case UtilityNodeProperty.NodePipeEntrance1:
            case UtilityNodeProperty.NodePipeEntrance2:
            case UtilityNodeProperty.NodePipeEntrance3:
            case UtilityNodeProperty.NodePipeEntrance4:
                {
                    // Pipe entrance sizes exist only for connector nodes, whose material is read
                    // as a PressureFitting.
                    if (this.Node.NodeType != UtilityNodeType.Connector)
                        return null;
                    PressureFitting connector = (PressureFitting)materials.Lookup(this.Node.MaterialProperties);
                    DesignValue? pipe = null;
                    // Entrance n maps to Diameter[n-1] and is used only when Count exceeds n-1.
                    // For example, entrance 3 on a fitting with Count 2 leaves pipe null, so null
                    // is returned.
                    if (this.Criteria.NodeProperty == UtilityNodeProperty.NodePipeEntrance1)
                    {
                        if (connector.Count > 0)
                            pipe = DesignValue.CreateDistanceValue(connector.Diameter[0], this.Criteria.Tolerance);
                    }
                    else if (this.Criteria.NodeProperty == UtilityNodeProperty.NodePipeEntrance2)
                    {
                        if (connector.Count > 1)
                            pipe = DesignValue.CreateDistanceValue(connector.Diameter[1], this.Criteria.Tolerance);
                    }
                    else if (this.Criteria.NodeProperty == UtilityNodeProperty.NodePipeEntrance3)
                    {
                        if (connector.Count > 2)
                            pipe = DesignValue.CreateDistanceValue(connector.Diameter[2], this.Criteria.Tolerance);
                    }
                    else if (this.Criteria.NodeProperty == UtilityNodeProperty.NodePipeEntrance4)
                    {
                        if (connector.Count > 3)
                            pipe = DesignValue.CreateDistanceValue(connector.Diameter[3], this.Criteria.Tolerance);
                    }
                    return pipe;
                }
            case UtilityNodeProperty.NodeMaxBoxSize:
                {
                    if (this.Node.NodeType == UtilityNodeType.Transition)
                    {
                        JunctionBox box = (JunctionBox)materials.Lookup(this.Node.MaterialProperties);
                        // Outer length is the inner length plus one wall thickness at each end.
                        // For example, length 1.2 and thickness 0.15 give 1.2 + 0.3 = 1.5.
                        double boxLength = box.Length + 2.0 * box.Thickness;
                        return DesignValue.CreateLengthValue(DesignValueSubTypes.DseHorizontal,
                            boxLength, this.Criteria.Tolerance);
                    }
                    return null;
                }
            case UtilityNodeProperty.NodeMaxBoxWidth:
                {
                    if (this.Node.NodeType == UtilityNodeType.Transition)
                    {
                        JunctionBox box = (JunctionBox)materials.Lookup(this.Node.MaterialProperties);
                        // Outer width uses the same rule as length: inner width plus two wall
                        // thicknesses.
                        double boxWidth = box.Width + 2.0 * box.Thickness;
                        return DesignValue.CreateWidthValue(DesignValueSubTypes.DseWidth, boxWidth, this.Criteria.Tolerance);
                    }
                    return null;
                }
            case UtilityNodeProperty.NodeDrainageDirection:
                {
                    // Drainage direction is the node's own orientation, offered only for rounded
                    // and transition nodes.
                    switch (this.Node.NodeType)
                    {
                        case UtilityNodeType.Rounded:
                        case UtilityNodeType.Transition:
                            {
                                return DesignValue.CreateBearingValue(DesignValueSubTypes.DseHorizontal,
                                    this.Node.Orientation, this.Criteria.Tolerance);
                            }
                        default:
                            {
                                return null;
                            }
                    }
                }
            case UtilityNodeProperty.NodeTransitionOffsetAngle:
                {
                    // A rounded node uses its orientation unchanged. A transition box subtracts
                    // its center angle, so orientation 90 with center angle 30 gives 60, in
                    // whatever angular units the node stores.
                    if (this.Node.NodeType == UtilityNodeType.Rounded)
                    {
                        return DesignValue.CreateBearingValue(DesignValueSubTypes.DseInvert,
                            this.Node.Orientation, this.Criteria.Tolerance);
                    }
                    if (this.Node.NodeType == UtilityNodeType.Transition)
                    {
                        JunctionBox box = (JunctionBox)materials.Lookup(this.Node.MaterialProperties);
                        // As with center distance, a center entrance removes the offset, so the
                        // criterion yields null.
                        if (box.CenterEntrance)
                            return null;
                        return DesignValue.CreateBearingValue(DesignValueSubTypes.DseInvert,
                            this.Node.Orientation - box.CenterAngle, this.Criteria.Tolerance);
                    }
                    return null;
                }
            case UtilityNodeProperty.NodeSiteClass:
                {
                    return DesignValue.CreateTextValue(this.Node.SiteImprovement.Class);
                }
            case UtilityNodeProperty.NodeColor:
                {
                    return DesignValue.CreateColorValue(this.Node.Color);
                }
            case UtilityNodeProperty.NodeDiameter:
                {
                    if (this.Node.NodeType == UtilityNodeType.Rectangular ||
                        this.Node.NodeType == UtilityNodeType.Rounded)
                    {
                        ManholeSiteI manhole = (ManholeSiteI)materials.Lookup(this.Node.MaterialProperties);
                        // The diameter is derived from the manhole material by
                        // ManholeNodePoint.ComputeDiameter rather than read directly.
                        double diameter = ManholeNodePoint.ComputeDiameter(manhole);
                        return DesignValue.CreateDiameterValue(DesignValueSubTypes.DseInvert, diameter,
                            this.Criteria.Tolerance);
                    }
                    return null;
                }
            case UtilityNodeProperty.NodeName:
                {
                    return DesignValue.CreateTextValue(this.Node.Name);
                }
            // Max is reported as an unrecognized value carrying a message that names the property,
            // so the caller gets text to show rather than a silent null.
            case UtilityNodeProperty.Max:
                {
                    return DesignValue.CreateUnrecognizedValue(string.Format("Utility node criterion, the NodeProperty {0} is not supported in Drainage and Utility V1.", this.Criteria.NodeProperty));
                }
            // Any other property gives null, which callers treat as not applicable.
            default:
                {
                    return null;
                }
        }
    }
}

/*
 * A fixed point shape built from coordinates or from an NLLocation. Name, description, location
 * and size are set only at construction, and their setters accept a value but store nothing. A NaN
 * elevation sets the inherited Flagged state. The location feeds extents, boundary and distance,
 * and the indexer returns name or description by attribute key. Index, mark, plot and display
 * colour are plain mutable state for callers.
 */
using System;
using System.Drawing;
using JetBrains.Annotations;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;

internal class ShapePoint : ShapeObject, IGCPoint, IGCShapeObject, INLPointLocation, IEquatable<IGCShapeObject>, INLFormattableSmartString
{
    private readonly NLLocation location;
    private readonly string name;
    private readonly string description;
    private readonly double size;
    private int primaryIndex;
    private int secondaryIndex;
    private bool isMarked;
    private bool isPlotted;
    private Color displayColor;
    public double X => location.x;
    public double Y => location.y;
    public double Z => location.z;

    public int PrimaryIndex
    {
        get => primaryIndex;
        set => primaryIndex = value;
    }

    public int SecondaryIndex
    {
        get => secondaryIndex;
        set => secondaryIndex = value;
    }

    public bool IsMarked
    {
        get => isMarked;
        set => isMarked = value;
    }

    public bool IsPlotted
    {
        get => isPlotted;
        set => isPlotted = value;
    }

    public Color DisplayColor
    {
        get => displayColor;
        set => displayColor = value;
    }


    /// <summary>
    /// Adds this point's location to the caller's extents and always reports true.
    /// </summary>
    public bool ExpandExtents(NLExtents extents)
    {
        extents.AddPoint(location);
        return true;
    }


    public string Name
    {
        get => name;
        // The backing field is readonly, so assignments here have no effect.
        set { }
    }

    public string Description
    {
        get => description;
        set { }
    }

    public bool IsControlPoint() => false;

    public bool IsStakeoutPoint() => false;

    public override bool IsVisible() => true;

    /// <summary>
    /// The boundary is degenerate: both corners are the point's own location.
    /// </summary>
    public override NLBoundary Boundary => new NLBoundary(Location, Location);


    NLLocation INLPointLocation.Location
    {
        get => location;

        set { }
    }

    public NLLocation Location
    {
        get => location;
        set { }
    }

    public double Size
    {
        get => size;
        set { }
    }

    /// <summary>
    /// With this constructor Size stays 0.
    /// </summary>
    public ShapePoint([NotNull] VclDocument document, double x, double y, double z, string pointName, string pointDescription)
        : base(document)
    {
        name = pointName;
        description = pointDescription;
        location = new NLLocation(x, y, z);
        // Marks points without an elevation: z = NaN gives IsFlagged true, while z = 12.5 gives
        // false.
        Flagged = double.IsNaN(z);
    }

    /// <summary>
    /// With this constructor Description stays null.
    /// </summary>
    public ShapePoint([NotNull] VclDocument document, [NotNull] NLLocation pointLocation, [NotNull] string pointName, double pointSize)
        : base(document)
    {
        name = pointName;
        location = pointLocation;
        size = pointSize;
        Flagged = double.IsNaN(location.z);
    }


    /// <summary>
    /// The distance comes from NLLocation.Inverse on this point's location.
    /// </summary>
    public override double DistanceFrom(NLLocation loc) => Location.Inverse(loc);

    [NotNull]
    public override object this[[NotNull] ShapeAttribute attribute]
    {
        get
        {
            // Any attribute other than Description or Name yields null.
            if (attribute == PointAttributes.Description)
            {
                return description;
            }
            if (attribute == PointAttributes.Name)
            {
                return name;
            }
            return null;
        }
    }

    public override IShapeAttributeMap this[[NotNull] params ShapeAttribute[] atttributes] => null;

    /// <summary>
    /// The name is also the text produced by both smart-string conversions.
    /// </summary>
    public override string ToString() => name;

    NLSmartString INLFormattableSmartString.ToSmartString() => NLSmartString.FromFixedText(ToString());
} // ~ShapePoint

/*
 * Base for shape objects that belong to a VclDocument. It holds the owning document, current
 * colour, layer, z-order, flag and load-time point, and leaves boundary, visibility and attribute
 * lookup to subclasses. Colour works as a pair: the first SetColor call also records the colour
 * that ResetToInitialColor later restores. Equality and hashing are the reference equality
 * inherited from object.
 */
using System;
using System.Drawing;
using JetBrains.Annotations;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;

internal abstract class ShapeObject :
    IGCShapeObject,
    IEquatable<IGCShapeObject>,
    INLFormattableSmartString
{
    public Color CurrentColor;
    public ShapeLayer Layer;
    private readonly VclDocument document;
    private Color initialColor;
    private bool hasInitialColor;
    protected bool Flagged;
    private int loadTimePoint;
    private int zOrder;

    public virtual IGCShapeLayer GetLayer() => Layer;

    public virtual Color GetColor() => CurrentColor;

    /// <summary>
    /// Only the first call records the initial colour. For example, SetColor(Red) then
    /// SetColor(Blue) leaves Blue current and Red as the initial colour.
    /// </summary>
    public virtual void SetColor(Color color)
    {
        CurrentColor = color;
        if (!hasInitialColor)
        {
            initialColor = color;
            hasInitialColor = true;
        }
    }

    /// <summary>
    /// Before any SetColor call this resets to default(Color).
    /// </summary>
    public void ResetToInitialColor() => CurrentColor = initialColor;

    public virtual bool Equals(IGCShapeObject other) => base.Equals(other);

    public override bool Equals(object obj) => base.Equals(obj);

    public override int GetHashCode() => base.GetHashCode();

    public int ZOrder
    {
        get => zOrder;
        set => zOrder = value;
    }

    public IGCShapeObjectDocument OwnerDocument => document;

    public abstract NLBoundary Boundary
    {
        get;
    }

    /// <summary>
    /// By default no distance can be measured, so every other object compares as nearer; ShapePoint
    /// overrides this.
    /// </summary>
    public virtual double DistanceFrom(NLLocation loc) => double.MaxValue;

    public VclDocument Document => document;

    public bool IsFlagged
    {
        get => Flagged;
        set => Flagged = value;
    }

    /// <summary>
    /// Calls made through IGCShapeObject get true here, whatever the subclass's public IsVisible
    /// returns.
    /// </summary>
    bool IGCShapeObject.IsVisible() => true;

    public abstract object this[ShapeAttribute attribute]
    {
        get;
    }

    public abstract IShapeAttributeMap this[params ShapeAttribute[] atttributes]
    {
        get;
    }


    int IGCShapeObject.LoadTimePoint
    {
        get => loadTimePoint;
        set => loadTimePoint = value;
    }
    public ShapeObject(VclDocument document) => this.document = document;

    /// <summary>
    /// Uses ToString, which ShapePoint overrides to return the point name.
    /// </summary>
    public NLSmartString ToFixedSmartString() => NLSmartString.FromFixedText(ToString());

    public abstract bool IsVisible();

    NLSmartString INLFormattableSmartString.ToSmartString() => ToFixedSmartString();
}

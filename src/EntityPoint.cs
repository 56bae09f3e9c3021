/*
 * Holds a shape point that also keeps an ISnapIn given at construction. Coordinates, naming and
 * flagging all come from the ShapePoint base.
 */
using System;
using JetBrains.Annotations;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.VclData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Interfaces.SnapIn;

internal class EntityPoint : ShapePoint, IGCPoint, IGCShapeObject, INLPointLocation, IEquatable<IGCShapeObject>, INLFormattableSmartString, IGCEntityPoint
{
    private ISnapIn snapIn;


    /// <summary>
    /// x, y, z, name and description pass straight to ShapePoint, so a NaN z flags the point there.
    /// </summary>
    public EntityPoint(VclDocument document, double x, double y, double z, string name, string description, ISnapIn entity)
        : base(document, x, y, z, name, description)
    {
        snapIn = entity;
    }
}

/*
 * A named layer whose LayerName reports the public Title field; a new layer starts visible.
 */
using Brimeto.SCS900.Framework.Data;

internal class ShapeLayer : IGCShapeLayer
{
    public string Title;
    private bool visible;
    public ShapeLayer()
    {
        Visible = true;
    }

    public bool Visible
    {
        get => visible;

        set => visible = value;
    }

    public string LayerName() => Title;
}

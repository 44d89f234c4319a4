/*
 * Draws a dashed vertical guide line, with filled marker shapes at its top and bottom, in an
 * element's adorner layer. It also declares an abstract base for editor controls that carry a data
 * type property and its value. The adorner's setters only store values. The line uses them when it
 * is next rendered.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.CSContracts.AdvancedDataTypes;

internal sealed class OffsetMarkerAdorner : Adorner
{
    private bool markersShown;
    private double horizontalOffset;
    private double? verticalExtent;

    public OffsetMarkerAdorner(UIElement adornedElement, bool showMarkers = false, double horizontalOffset = 0d, double? verticalExtent = null) : base(adornedElement)
    {
        // Keeps the adorner out of hit testing so mouse input reaches the elements beneath it.
        IsHitTestVisible = false;
        SetMarkersShown(showMarkers);
        HorizontalOffset = horizontalOffset;
        SetVerticalExtent(verticalExtent);
    }

    public bool AreMarkersShown()
    {
        return markersShown;
    }

    public void SetMarkersShown(bool value)
    {
        markersShown = value;
    }

    public double HorizontalOffset
    {
        get { return horizontalOffset; }
        set { horizontalOffset = value; }
    }

    public double? GetVerticalExtent()
    {
        return verticalExtent;
    }

    public void SetVerticalExtent(double? value)
    {
        verticalExtent = value;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // The flag moves the line to the adorned element's right edge before the offset is added:
        // width 100 and offset 3 give x 103 when it is set and 3 when it is not.
        double x = (AreMarkersShown() ? AdornedElement.RenderSize.Width : 0d) + HorizontalOffset;
        // Without an explicit extent the line spans the element's full rendered height.
        double height = GetVerticalExtent() ?? AdornedElement.RenderSize.Height;
        Point start = new Point(x, 0d);
        Point end = new Point(x, height);
        Brush brush = (Brush)FindResource(ResourceStrings.ResolveString(548666373));
        Pen pen = new Pen(brush, 2d);
        pen.DashCap = PenLineCap.Square;
        // Dash and gap lengths are multiples of the 2-unit pen thickness, so each dash and each
        // gap is 4 units long.
        pen.DashStyle = new DashStyle(new ReadOnlyArrayWrapper<double>(new double[] { 2d, 2d }), 0d);
        drawingContext.DrawLine(pen, start, end);
        Geometry bottomMarker = Geometry.Parse(ResourceStrings.ResolveString(548664154)).Clone();
        // Both markers shift 4 units left of the line; the bottom one starts at the line's end and
        // the top one starts 5 units above the element's top edge.
        bottomMarker.Transform = new TranslateTransform(x - 4d, height);
        drawingContext.DrawGeometry(brush, null, bottomMarker);
        Geometry topMarker = Geometry.Parse(ResourceStrings.ResolveString(548664131)).Clone();
        topMarker.Transform = new TranslateTransform(x - 4d, -5d);
        drawingContext.DrawGeometry(brush, null, topMarker);
    }
}

internal abstract class DataTypePropertyEditorBase : System.Windows.Controls.UserControl
{
    private DataTypePropertyBase property;
    private DataTypePropertyValueBase propertyValue;

    public abstract void InitializeView();

    public abstract void LoadFromCondition();

    public abstract bool IsValid();

    public abstract void SaveToCondition();

    protected DataTypePropertyEditorBase()
    {
    }

    public DataTypePropertyBase GetProperty()
    {
        return property;
    }

    public void SetProperty(DataTypePropertyBase value)
    {
        property = value;
    }

    public DataTypePropertyValueBase GetPropertyValue()
    {
        return propertyValue;
    }

    public void SetPropertyValue(DataTypePropertyValueBase value)
    {
        propertyValue = value;
    }
}

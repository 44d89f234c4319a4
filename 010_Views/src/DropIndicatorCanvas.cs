/*
 * Canvas that wraps a condition tree item with a group flag and can draw a dashed horizontal drop
 * line across its middle. UpdateDropLine toggles the line and repaints only when its state
 * actually changes.
 */
using System;
using System.Windows;
using System.Windows.Media;

internal sealed class DropIndicatorCanvas : System.Windows.Controls.Canvas
{
    /// <summary>
    /// the ConditionTree column area
    /// </summary>
    private Morph.CSContracts.Conditions.ConditionTreeItem conditionTreeColumn;

    private bool isGroup;

    private bool showFlagBoundary;

    public DropIndicatorCanvas(Morph.CSContracts.Conditions.ConditionTreeItem toEncapsulate, bool isGroup) : base()
    {
        this.AllowDrop = true;
        this.UseLayoutRounding = true;
        this.SnapsToDevicePixels = true;
        this.SetConditionItem(toEncapsulate);
        this.SetIsGroup(isGroup);
    }

    /// <summary>
    /// Returns the ConditionTreeColumn that is encapsulated by this control
    /// </summary>
    public Morph.CSContracts.Conditions.ConditionTreeItem GetConditionItem()
    {
        return this.conditionTreeColumn;
    }

    private void SetConditionItem(Morph.CSContracts.Conditions.ConditionTreeItem value)
    {
        this.conditionTreeColumn = value;
    }

    public bool IsGroup()
    {
        return this.isGroup;
    }

    private void SetIsGroup(bool value)
    {
        this.isGroup = value;
    }

    public bool IsDropLineShown()
    {
        return showFlagBoundary;
    }

    private void SetDropLineShown(bool value)
    {
        showFlagBoundary = value;
    }

    public void UpdateDropLine(bool value)
    {
        if (IsDropLineShown() == value) return;

        SetDropLineShown(value);
        // Forces OnRender to run so the line appears or disappears.
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Background is painted here, and a null Background with a null pen draws nothing.
        drawingContext.DrawRectangle(
            Background,
            null,
            new Rect(0, 0, ActualWidth, ActualHeight));

        if (!IsDropLineShown()) return;

        // The line is centred vertically with y rounded up, so a height of 21 puts it at 11, and
        // its ends are inset 0.5 from each side.
        double y = Math.Ceiling(ActualHeight / 2.0);

        var pt1 = new Point(0.5, y);
        var pt2 = new Point(ActualWidth - 0.5, y);

        // FindResource throws if the key is not found.
        var pen = new Pen(
            (Brush)FindResource(ResourceStrings.ResolveString(548666373)),
            2.0 );

        pen.DashCap = PenLineCap.Square;
        // Dashes and gaps are each 2 pen widths long.
        pen.DashStyle = new DashStyle( new[]{2d, 2d}, 0d);

        drawingContext.DrawLine(pen, pt1, pt2);
    }
}

/*
 * Holds the plot area of a chart renderer: its rectangle, its series collection and the bar
 * geometry those series share. Layout counts the bar series, derives a total bar width from the
 * host's scale factor, splits it evenly among them, numbers them and sets a half-slot offset, then
 * has all items update. Render clips to the bounds and draws every item over the zoom controller's
 * visible range. Several public members only forward to the getters.
 */
using SeriesKind = Morph.CSContracts.SeriesStyle;
/// <summary>
/// The plot area of a GraphCanvasRenderer: its bounds, its series and the bar widths they share.
/// </summary>
internal sealed class PlotArea {
    private System.Windows.Rect bounds;
    private GraphCanvasRenderer host;
    private bool isActive;
    private double contentWidth;
    private double itemWidth;
    private int itemCount;
    private double itemOffset;
    /// <summary>
    /// Starts as an empty collection, so Layout and Render have something to iterate before
    /// SetItems is called.
    /// </summary>
    private ChartItemCollection items = new ChartItemCollection();

    private bool includesZero;

    public PlotArea(GraphCanvasRenderer b) {
        SetHost(b);
    }

    public ChartItemCollection GetItems() {
        return items;
    }

    public void SetItems(ChartItemCollection b) {
        items = b;
    }

    public System.Windows.Rect GetBounds() {
        return bounds;
    }

    /// <summary>
    /// Forwarding aliases of the getters; each returns the same field as its target.
    /// </summary>
    public System.Windows.Rect Bounds() => GetBounds();

    public ChartItemCollection GetSeries() => GetItems();

    public SeriesRenderer CreateSeries() => CreateItem();

    public double BarWidth() => GetContentWidth();

    public double GetGroupedBarWidth() => GetItemWidth();

    public double GetChartOverlayOffset() => GetItemOffset();

    /// <summary>
    /// Whether the value range of every series takes in 0 (the chart's "Y axis includes 0").
    /// </summary>
    public bool IsZeroBased() => includesZero;

    public void SetIncludesZero(bool b) => includesZero = b;

    public void SetBounds(System.Windows.Rect b) {
        bounds = b;
    }

    public GraphCanvasRenderer GetHost() {
        return host;
    }

    private void SetHost(GraphCanvasRenderer b) {
        host = b;
    }

    public bool GetIsActive() {
        return isActive;
    }

    public void SetIsActive(bool b) {
        isActive = b;
    }

    public double GetContentWidth() {
        return contentWidth;
    }

    private void SetContentWidth(double b) {
        contentWidth = b;
    }

    public double GetItemWidth() {
        return itemWidth;
    }

    private void SetItemWidth(double b) {
        itemWidth = b;
    }

    public int GetItemCount() {
        return itemCount;
    }

    private void SetItemCount(int b) {
        itemCount = b;
    }

    public double GetItemOffset() {
        return itemOffset;
    }

    private void SetItemOffset(double b) {
        itemOffset = b;
    }

    public void Layout() {
        // Only bar series share width; other kinds are skipped here but still updated and drawn
        // below.
        System.Collections.Generic.List<SeriesRenderer> b = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(GetItems(), item => item.GetKind() == SeriesKind.Bar));
        SetItemCount(b.Count);
        if (GetItemCount() > 0) {
            double d = GetHost().GetScaleFactor() * 0.875;
            // Caps the width at one unit below the scale factor, or at the factor itself when it
            // is at most 1. Scale 20 gives 17.5 (kept); scale 4 gives 3.5, capped to 3; scale 0.8
            // gives 0.8.
            if (d > GetHost().GetScaleFactor() - 1.0) {
                d = GetHost().GetScaleFactor() <= 1.0 ? GetHost().GetScaleFactor() : GetHost().GetScaleFactor() - 1.0;
            }

            SetContentWidth(d);
            SetItemWidth(d / GetItemCount());
            // Numbers bar series 0..n-1 in collection order, so each can find its slot in the
            // group.
            for (int e = 0; e <= GetItemCount() - 1; e++) {
                b[e].SetSeriesIndex(e);
            }

            // Math.Round rounds halves to even, so 17.5 over 3 bars gives round(2.92) = 3, and 0.5
            // gives 0.
            SetItemOffset(System.Math.Round(GetContentWidth() / GetItemCount() / 2.0));
            // Keeps the offset at least 1 when rounding yields 0.
            if (GetItemOffset() == 0.0) {
                SetItemOffset(1.0);
            }
        }

        GetItems().UpdateAll();
    }

    public void Render(System.Windows.Media.DrawingContext b, int d, int e) {
        b.PushClip(new System.Windows.Media.RectangleGeometry(GetBounds()));
        GetItems().DrawAll(b, d, e, GetHost().GetZoomController().GetVisibleStart(), GetHost().GetZoomController().GetVisibleEnd());
        // Pops the clip pushed above so later drawing is not clipped.
        b.Pop();
    }

    public SeriesRenderer CreateItem() {
        return new SeriesRenderer(GetHost());
    }
}

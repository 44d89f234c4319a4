/*
 * Turns one column of numbers into WPF drawing calls on a chart's plot area. The chart renderer
 * supplies the plot bounds, the per-row scale factor, the orientation and the bar composition
 * mode. The series holds its own data source, kind, colour, dot size and index among the chart's
 * series. Draw dispatches by kind to a vertical or horizontal routine, which maps the row index to
 * one axis and the value to the other through ChartHelpers. The min and max passed to Draw come
 * from the caller, not from UpdateRange, so the scale is decided outside the series.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using SeriesKind = Morph.CSContracts.SeriesStyle;
/// <summary>
/// Draws one data series onto a chart as bars, lines, areas, dots or dashes, in vertical or horizontal
/// layout. The chart is fixed at construction, while data, kind, colour and dot size can change
/// between draws.
/// </summary>
internal sealed class SeriesRenderer
{
    string _Name = string.Empty;
    /// <summary>
    /// _DotSize sets the line and dash thickness and the dot radius; _Kind selects the routine Draw
    /// uses.
    /// </summary>
    int _DotSize;SeriesKind _Kind;
    System.Windows.Media.Color _Color;
    ColumnRangeCalculator? _Data;
    GraphCanvasRenderer _Chart;
    object? _Tag;
    /// <summary>
    /// Written only by UpdateRange; both are 0 when the data lacks a minimum or maximum.
    /// </summary>
    decimal _MinValue,_MaxValue;
    Morph.FSContracts.ColumnFormat? _Format;
    /// <summary>
    /// Position of this series among the chart's series; it shifts and narrows bars in the grouped
    /// and overlap modes.
    /// </summary>
    int _SeriesIndex;
    /// <summary>
    /// The chart cannot be replaced afterwards because its setter is private; the colour starts as
    /// steel blue.
    /// </summary>
    public SeriesRenderer(GraphCanvasRenderer chart)
    {
        SetChart(chart);
        SetColor(System.Windows.Media.Colors.SteelBlue);
    }
    public string Name
    {
        get => _Name;
        set => _Name = value;
    }
    public SeriesKind GetKind() => _Kind;
    public void SetKind(SeriesKind val) => _Kind = val;
    public System.Windows.Media.Color GetColor() => _Color;
    public void SetColor(System.Windows.Media.Color val) => _Color = val;
    public int GetDotSize() => _DotSize;
    public void SetDotSize(int val) => _DotSize = val;
    public ColumnRangeCalculator? GetData() => _Data;
    public void SetData(ColumnRangeCalculator? val) => _Data = val;
    public GraphCanvasRenderer GetChart() => _Chart;
    private void SetChart(GraphCanvasRenderer val) => _Chart = val;
    public object? Tag
    {
        get => _Tag;
        set => _Tag = value;
    }
    public Morph.FSContracts.ColumnFormat? GetFormat() => _Format;
    public void SetFormat(Morph.FSContracts.ColumnFormat? val) => _Format = val;
    public int GetSeriesIndex() => _SeriesIndex;
    public void SetSeriesIndex(int val) => _SeriesIndex = val;
    public decimal GetMinValue() => _MinValue;
    public decimal GetMaxValue() => _MaxValue;
    /// <summary>
    /// Requires data to be set. If either bound is missing, the range collapses to 0..0. On a
    /// zero-based plot the range is stretched to include 0: data from 5 to 20 gives 0..20, and data
    /// from -8 to -2 gives -8..0. Otherwise the data bounds are kept as they are.
    /// </summary>
    public void UpdateRange()
    {
        if (GetData()!.GetMaximum() == null || GetData()!.GetMinimum() == null)
        {
            _MinValue = _MaxValue = 0;
            return;
        }

        _MinValue = GetChart()!.GetPlotArea().IsZeroBased() ? Math.Min(0, GetData()!.GetMinimum()!.Value) : GetData()!.GetMinimum()!.Value;
        _MaxValue = GetChart()!.GetPlotArea().IsZeroBased() ? Math.Max(0, GetData()!.GetMaximum()!.Value) : GetData()!.GetMaximum()!.Value;

        if (_MinValue > _MaxValue)
            Morph.CSContracts.Util.HelperUtil.Swap(ref _MinValue, ref _MaxValue);
    }
    /// <summary>
    /// Draws rows start through end inclusive, scaling values between min and max. An area is its
    /// line with the area down to the baseline filled; a scatter is drawn as dots.
    /// </summary>
    public void Draw(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        // Area reuses the line routine with fill turned on; a kind that matches none of these
        // branches draws nothing.
        if (GetKind() == SeriesKind.Bar)
            DrawBars(dc, start, end, min, max);
        else if (GetKind() == SeriesKind.Line)
            DrawLines(dc, start, end, min, max);
        else if (GetKind() == SeriesKind.Area)
            DrawLines(dc, start, end, min, max, true);
        else if (GetKind() == SeriesKind.Dot || GetKind() == SeriesKind.Scatter)
            DrawDots(dc, start, end, min, max);
        else if (GetKind() == SeriesKind.Dash)
            DrawDashes(dc, start, end, min, max);
    }
    private void DrawBars(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        if (GetChart().IsVertical())
            DrawVerticalBars(dc, start, end, min, max);
        else
            DrawHorizontalBars(dc, start, end, min, max);
    }
    /// <summary>
    /// Bars grow from the pixel position of value 0 toward each value. When 0 lies outside
    /// min..max, that base is clamped into the plot's top..bottom span, so every bar starts at a
    /// plot edge.
    /// </summary>
    private void DrawVerticalBars(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        var baseY = ChartHelpers.InterpolateCoordinate(0m, min, max, GetChart().GetPlotArea().Bounds().Top, GetChart().GetPlotArea().Bounds().Height);
        if (baseY < GetChart().GetPlotArea().Bounds().Top) baseY = GetChart().GetPlotArea().Bounds().Top;
        if (baseY > GetChart().GetPlotArea().Bounds().Bottom) baseY = GetChart().GetPlotArea().Bounds().Bottom;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        int i;
        for (i = start; i <= end; i++)
        {
            var val = GetData()!.GetNumberValue(i);
            // Zero is skipped along with null, because its bar would have no length.
            if (val == null || val == 0)
                continue;

            var x = GetBarOffsetX(i, start);
            var width = GetBarWidth();
            var y = ChartHelpers.InterpolateCoordinate(val.Value, min, max, GetChart().GetPlotArea().Bounds().Top, GetChart().GetPlotArea().Bounds().Height);
            // The value end can fall on either side of the base, depending on the value's sign
            // relative to 0.
            var rect = ChartHelpers.NormalizeRect(x, y, x + width, baseY);
            dc.DrawRectangle(brush, null, rect);
        }
    }
    /// <summary>
    /// Mirrors the vertical case. The row index runs down the Y axis and values run across X
    /// through InterpolateValue, with the base at value 0 clamped between the plot's left and right
    /// edges.
    /// </summary>
    private void DrawHorizontalBars(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        var baseX = ChartHelpers.InterpolateValue(0m, min, max, GetChart().GetPlotArea().Bounds().Left, GetChart().GetPlotArea().Bounds().Width);
        if (baseX < GetChart().GetPlotArea().Bounds().Left) baseX = GetChart().GetPlotArea().Bounds().Left;
        if (baseX > GetChart().GetPlotArea().Bounds().Right) baseX = GetChart().GetPlotArea().Bounds().Right;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        int i;
        for (i = start; i <= end; i++)
        {
            var val = GetData()!.GetNumberValue(i);
            if (val == null || val == 0)
                continue;

            var y = GetBarOffsetY(i, start);
            var length = GetBarWidth();
            var x = ChartHelpers.InterpolateValue(val.Value, min, max, GetChart().GetPlotArea().Bounds().Left, GetChart().GetPlotArea().Bounds().Width);
            var rect = ChartHelpers.NormalizeRect(baseX, y, x, y + length);
            dc.DrawRectangle(brush, null, rect);
        }
    }
    /// <summary>
    /// Bar thickness depends on the composition mode. Neighbors gives each series the grouped
    /// width, and Bullet keeps the full bar width. Any other mode narrows the bar by twice the
    /// overlay offset per series index, never below 1. Example: bar width 20 and offset 3 give 20 -
    /// 2*3*2 = 8 at index 2, while index 4 gives -4, raised to 1.
    /// </summary>
    public double GetBarWidth()
    {
        if (GetChart().GetSeriesData() == BarCompositionType.Neighbors)
            return GetChart().GetPlotArea().GetGroupedBarWidth();

        if (GetChart().GetSeriesData() == BarCompositionType.Bullet)
            return GetChart().GetPlotArea().BarWidth();

        var r = GetChart().GetPlotArea().BarWidth() - GetSeriesIndex() * GetChart().GetPlotArea().GetChartOverlayOffset() * 2;
        if (r < 1) r = 1;

        return r;
    }
    /// <summary>
    /// Start by finding the row's centre, using the plot's left edge plus half a scale step as the
    /// origin, then take away half the full bar width. Neighbors then moves the bar right by one
    /// grouped width per series index. Overlap moves it by the overlay offset per index but never
    /// past the row centre (the limit). Example: centre 100 and bar width 20 give 90; offset 3 at
    /// index 2 gives 96, while index 5 gives 105, which is capped to 100.
    /// </summary>
    public double GetBarOffsetX(int pos, int start)
    {
        var eX = ChartHelpers.IndexToCoordinate(pos, start, GetChart().GetPlotArea().Bounds().Left + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor()) - GetChart().GetPlotArea().BarWidth() / 2;
        if (GetChart().GetSeriesData() == BarCompositionType.Neighbors)
        {
            eX += GetChart().GetPlotArea().GetGroupedBarWidth() * GetSeriesIndex();
        }
        else if (GetChart().GetSeriesData() == BarCompositionType.Overlap)
        {
            var limit = eX + GetChart().GetPlotArea().BarWidth() / 2;
            eX += GetSeriesIndex() * GetChart().GetPlotArea().GetChartOverlayOffset();
            if (eX > limit) eX = limit;
        }

        return eX;
    }
    /// <summary>
    /// Same placement as GetBarOffsetX along the vertical axis, measured from the plot's top, for
    /// horizontal bars.
    /// </summary>
    public double GetBarOffsetY(int pos, int start)
    {
        var eY = ChartHelpers.IndexToCoordinate(pos, start, GetChart().GetPlotArea().Bounds().Top + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor()) - GetChart().GetPlotArea().BarWidth() / 2;
        if (GetChart().GetSeriesData() == BarCompositionType.Neighbors)
        {
            eY += GetChart().GetPlotArea().GetGroupedBarWidth() * GetSeriesIndex();
        }
        else if (GetChart().GetSeriesData() == BarCompositionType.Overlap)
        {
            var limit = eY + GetChart().GetPlotArea().BarWidth() / 2;
            eY += GetSeriesIndex() * GetChart().GetPlotArea().GetChartOverlayOffset();
            if (eY > limit) eY = limit;
        }

        return eY;
    }
    private void DrawLines(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max, bool fill = false)
    {
        if (GetChart().IsVertical())
            DrawVerticalLines(dc, start, end, min, max, fill);
        else
            DrawHorizontalLines(dc, start, end, min, max, fill);
    }
    /// <summary>
    /// The area under one segment of an area series: the quad from the two points down (or across) to the
    /// baseline, in a fainter shade of the series colour.
    /// </summary>
    private void FillSegment(System.Windows.Media.DrawingContext dc, System.Windows.Point a, System.Windows.Point b, System.Windows.Point baseB, System.Windows.Point baseA)
    {
        var geometry = new System.Windows.Media.StreamGeometry();
        using (var context = geometry.Open())
        {
            // The figure is filled and closed, so the outline runs a, b, baseB, baseA and back to
            // a. The points must go around the quad in that order, or the shape crosses itself.
            context.BeginFigure(a, true, true);
            context.PolyLineTo(new[] { b, baseB, baseA }, false, false);
        }
        var color = GetColor();
        // Alpha 96 of 255 keeps the series hue but makes the fill partly transparent.
        dc.DrawGeometry(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(96, color.R, color.G, color.B)), null, geometry);
    }
    /// <summary>
    /// Joins consecutive non-null values with round-capped segments, and a null breaks the line.
    /// Thickness is the dot size capped at half a row step and raised to at least 1; for example,
    /// scale factor 10 with dot size 8 gives a pen 5 wide. A point with no segment drawn into it is
    /// shown as a dot only when the following row was found null, so a value between two nulls
    /// stays visible.
    /// </summary>
    private void DrawVerticalLines(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max, bool fill)
    {
        int i;
        var halfWidth = GetChart().GetScaleFactor() / 2;
        double thick = halfWidth < GetDotSize() ? halfWidth : GetDotSize();
        if (thick < 1) thick = 1;
        var dotRadius = thick == 1 ? 2d : thick;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        var pen = new System.Windows.Media.Pen(brush, thick) { StartLineCap = System.Windows.Media.PenLineCap.Round, EndLineCap = System.Windows.Media.PenLineCap.Round };
        double? prevX = null;
        double? prevY = null;
        bool nextVisible = false;
        // Rows keep the first visible row as their x origin even after start is widened. This way
        // the extra neighbour rows are placed on the same grid, and lines run toward the plot
        // edges instead of stopping at the first and last visible points.
        int visibleStart = start;
        if (start > 0) start -= 1;
        // Widened by one row at each end only where such a row exists: start 0 stays 0, and an end
        // already on the last row stays there.
        if (end < GetData()!.GetRowCount() - 1) end += 1;
        for (i = start; i <= end; i++)
        {
            var v = GetData()!.GetNumberValue(i);
            if (v == null)
            {
                prevX = null;
                prevY = null;
                continue;
            }

            // The last row has no following row, so nextVisible keeps its value from the previous
            // iteration.
            if (i < GetData()!.GetRowCount() - 1)
                nextVisible = GetData()!.GetNumberValue(i + 1) != null;

            var x = ChartHelpers.IndexToCoordinate(i, visibleStart, GetChart().GetPlotArea().Bounds().Left + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor());
            var y = ChartHelpers.InterpolateCoordinate(v.Value, min, max, GetChart().GetPlotArea().Bounds().Top, GetChart().GetPlotArea().Bounds().Height);
            // prevX and prevY are cleared whenever a null is met, so no segment bridges a gap.
            if (i > 0 && prevX != null && prevY != null)
            {
                if (fill)
                {
                    // The baseline is where value 0 falls, clamped into the plot as for bars.
                    var baseY = Math.Min(Math.Max(ChartHelpers.InterpolateCoordinate(0m, min, max, GetChart().GetPlotArea().Bounds().Top, GetChart().GetPlotArea().Bounds().Height), GetChart().GetPlotArea().Bounds().Top), GetChart().GetPlotArea().Bounds().Bottom);
                    FillSegment(dc, new System.Windows.Point(prevX.Value, prevY.Value), new System.Windows.Point(x, y), new System.Windows.Point(x, baseY), new System.Windows.Point(prevX.Value, baseY));
                }
                dc.DrawLine(pen, new System.Windows.Point(prevX.Value, prevY.Value), new System.Windows.Point(x, y));
            }
            else if (!nextVisible)
                dc.DrawEllipse(brush, null, new System.Windows.Point(x, y), dotRadius, dotRadius);

            prevX = x;
            prevY = y;
        }
    }
    /// <summary>
    /// Same as DrawVerticalLines with the axes swapped. prevPos holds the previous y, taken from
    /// the row index, and prevValue holds the previous x, taken from the value. The fill runs
    /// across to the x of value 0.
    /// </summary>
    private void DrawHorizontalLines(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max, bool fill)
    {
        int i;
        var halfWidth = GetChart().GetScaleFactor() / 2;
        double thick = halfWidth < GetDotSize() ? halfWidth : GetDotSize();
        if (thick < 1) thick = 1;
        var dotRadius = thick == 1 ? 2d : thick;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        var pen = new System.Windows.Media.Pen(brush, thick) { StartLineCap = System.Windows.Media.PenLineCap.Round, EndLineCap = System.Windows.Media.PenLineCap.Round };
        double? prevPos = null;
        double? prevValue = null;
        bool nextVisible = false;
        int visibleStart = start;
        if (start > 0) start -= 1;
        if (end < GetData()!.GetRowCount() - 1) end += 1;
        for (i = start; i <= end; i++)
        {
            var v = GetData()!.GetNumberValue(i);
            if (v == null)
            {
                prevPos = null;
                prevValue = null;
                continue;
            }

            if (i < GetData()!.GetRowCount() - 1)
                nextVisible = GetData()!.GetNumberValue(i + 1) != null;

            var y = ChartHelpers.IndexToCoordinate(i, visibleStart, GetChart().GetPlotArea().Bounds().Top + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor());
            var x = ChartHelpers.InterpolateValue(v.Value, min, max, GetChart().GetPlotArea().Bounds().Left, GetChart().GetPlotArea().Bounds().Width);
            if (i > 0 && prevPos != null && prevValue != null)
            {
                if (fill)
                {
                    var baseX = Math.Min(Math.Max(ChartHelpers.InterpolateValue(0m, min, max, GetChart().GetPlotArea().Bounds().Left, GetChart().GetPlotArea().Bounds().Width), GetChart().GetPlotArea().Bounds().Left), GetChart().GetPlotArea().Bounds().Right);
                    FillSegment(dc, new System.Windows.Point(prevValue.Value, prevPos.Value), new System.Windows.Point(x, y), new System.Windows.Point(baseX, y), new System.Windows.Point(baseX, prevPos.Value));
                }
                dc.DrawLine(pen, new System.Windows.Point(prevValue.Value, prevPos.Value), new System.Windows.Point(x, y));
            }
            else if (!nextVisible)
                dc.DrawEllipse(brush, null, new System.Windows.Point(x, y), dotRadius, dotRadius);

            prevPos = y;
            prevValue = x;
        }
    }
    private void DrawDots(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        if (GetChart().IsVertical())
            DrawVerticalDots(dc, start, end, min, max);
        else
            DrawHorizontalDots(dc, start, end, min, max);
    }
    /// <summary>
    /// Draws each non-null value as a filled circle whose radius equals the dot size. First, a size
    /// of twice the dot size plus one is capped at half a row step and raised to at least 1. That
    /// size only chooses between a one-pixel square (size 1) and the circle. Example: dot size 0
    /// gives diameter 1, so every point is a single pixel.
    /// </summary>
    private void DrawVerticalDots(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        int i;
        var halfWidth = GetChart().GetScaleFactor() / 2;
        double diameter = GetDotSize() * 2 + 1;
        var size = halfWidth < diameter ? halfWidth : diameter;
        if (size < 1) size = 1;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        for (i = start; i <= end; i++)
        {
            var val = GetData()!.GetNumberValue(i);
            if (val == null)
                continue;

            // Unlike the line routines, dots use start itself as the origin and draw no rows
            // outside start..end.
            var x = ChartHelpers.IndexToCoordinate(i, start, GetChart().GetPlotArea().Bounds().Left + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor());
            var y = ChartHelpers.InterpolateCoordinate(val.Value, min, max, GetChart().GetPlotArea().Bounds().Top, GetChart().GetPlotArea().Bounds().Height);
            if (size == 1)
                dc.DrawRectangle(brush, null, new System.Windows.Rect(new System.Windows.Point(x, y), new System.Windows.Size(1, 1)));
            else
                dc.DrawEllipse(brush, null, new System.Windows.Point(x, y), GetDotSize(), GetDotSize());
        }
    }
    /// <summary>
    /// Horizontal counterpart: the row index goes on Y from the plot's top, and the value goes on
    /// X.
    /// </summary>
    private void DrawHorizontalDots(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        int i;
        var halfWidth = GetChart().GetScaleFactor() / 2;
        double diameter = GetDotSize() * 2 + 1;
        var size = halfWidth < diameter ? halfWidth : diameter;
        if (size < 1) size = 1;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        for (i = start; i <= end; i++)
        {
            var val = GetData()!.GetNumberValue(i);
            if (val == null)
                continue;

            var y = ChartHelpers.IndexToCoordinate(i, start, GetChart().GetPlotArea().Bounds().Top + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor());
            var x = ChartHelpers.InterpolateValue(val.Value, min, max, GetChart().GetPlotArea().Bounds().Left, GetChart().GetPlotArea().Bounds().Width);
            if (size == 1)
                dc.DrawRectangle(brush, null, new System.Windows.Rect(new System.Windows.Point(x, y), new System.Windows.Size(1, 1)));
            else
                dc.DrawEllipse(brush, null, new System.Windows.Point(x, y), GetDotSize(), GetDotSize());
        }
    }
    private void DrawDashes(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        if (GetChart().IsVertical())
            DrawVerticalDashes(dc, start, end, min, max);
        else
            DrawHorizontalDashes(dc, start, end, min, max);
    }
    /// <summary>
    /// Each non-null value becomes a horizontal tick one row step wide, centred on the row at the
    /// value's height. The pen uses the line thickness with WPF's default flat caps. A scale factor
    /// of 0 gives the tick no length, so a 1-by-1 rectangle is drawn instead.
    /// </summary>
    private void DrawVerticalDashes(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        int i;
        var halfWidth = GetChart().GetScaleFactor() / 2;
        double thick = halfWidth < GetDotSize() ? halfWidth : GetDotSize();
        if (thick < 1) thick = 1;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        var pen = new System.Windows.Media.Pen(brush, thick);
        for (i = start; i <= end; i++)
        {
            var val = GetData()!.GetNumberValue(i);
            if (val == null)
                continue;

            var x = ChartHelpers.IndexToCoordinate(i, start, GetChart().GetPlotArea().Bounds().Left + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor());
            var y = ChartHelpers.InterpolateCoordinate(val.Value, min, max, GetChart().GetPlotArea().Bounds().Top, GetChart().GetPlotArea().Bounds().Height);
            var left = x - GetChart().GetScaleFactor() / 2;
            var right = x + GetChart().GetScaleFactor() / 2;
            if (left == right)
                dc.DrawRectangle(brush, null, ChartHelpers.NormalizeRect(x, y, x + 1, y + 1));
            else
                dc.DrawLine(pen, new System.Windows.Point(left, y), new System.Windows.Point(right, y));
        }
    }
    /// <summary>
    /// Horizontal counterpart: each tick is vertical, one row step tall, at the value's x.
    /// </summary>
    private void DrawHorizontalDashes(System.Windows.Media.DrawingContext dc, int start, int end, decimal min, decimal max)
    {
        int i;
        var halfWidth = GetChart().GetScaleFactor() / 2;
        double thick = halfWidth < GetDotSize() ? halfWidth : GetDotSize();
        if (thick < 1) thick = 1;
        var brush = new System.Windows.Media.SolidColorBrush(GetColor());
        var pen = new System.Windows.Media.Pen(brush, thick);
        for (i = start; i <= end; i++)
        {
            var val = GetData()!.GetNumberValue(i);
            if (val == null)
                continue;

            var y = ChartHelpers.IndexToCoordinate(i, start, GetChart().GetPlotArea().Bounds().Top + GetChart().GetHalfScaleFactor(), GetChart().GetScaleFactor());
            var x = ChartHelpers.InterpolateValue(val.Value, min, max, GetChart().GetPlotArea().Bounds().Left, GetChart().GetPlotArea().Bounds().Width);
            var top = y - GetChart().GetScaleFactor() / 2;
            var bottom = y + GetChart().GetScaleFactor() / 2;
            if (top == bottom)
                dc.DrawRectangle(brush, null, ChartHelpers.NormalizeRect(x, y, x + 1, y + 1));
            else
                dc.DrawLine(pen, new System.Windows.Point(x, top), new System.Windows.Point(x, bottom));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

/// <summary>
/// The value axis of a chart: the range of the plotted series rounded out to whole ticks, the tick
/// labels and the grid lines across the plot area. In a vertical chart it stands right of the plot
/// area, otherwise above it.
/// </summary>
internal sealed partial class ChartAxis
{
    private Rect bounds;
    private GraphCanvasRenderer context;
    private decimal minValue;
    private decimal maxValue = 1m;
    private List<decimal> ticks = new List<decimal>();

    public ChartAxis(GraphCanvasRenderer context)
    {
        SetContext(context);
    }

    public Rect GetBounds()
    {
        return bounds;
    }

    private void SetBounds(Rect value)
    {
        bounds = value;
    }

    public GraphCanvasRenderer GetContext()
    {
        return context;
    }

    private void SetContext(GraphCanvasRenderer value)
    {
        context = value;
    }

    /// <summary>
    /// The value at the start of the axis (the lowest tick).
    /// </summary>
    public decimal GetMinValue()
    {
        return minValue;
    }

    /// <summary>
    /// The value at the end of the axis (the highest tick).
    /// </summary>
    public decimal GetMaxValue()
    {
        return maxValue;
    }

    /// <summary>
    /// The lowest value drawn; the whole axis range is always shown.
    /// </summary>
    public decimal GetVisibleStart()
    {
        return GetMinValue();
    }

    /// <summary>
    /// The highest value drawn.
    /// </summary>
    public decimal GetVisibleEnd()
    {
        return GetMaxValue();
    }

    /// <summary>
    /// Measures the axis before the plot area is placed: the series ranges are refreshed, the ticks
    /// worked out for the length the plot area will have, and the band sized to the widest label
    /// (vertical chart) or to one line (horizontal chart). A band that does not fit collapses to 0.
    /// </summary>
    public void Layout()
    {
        GraphCanvasRenderer ctx = GetContext();
        Rect content = ctx.GetContentRect();
        Rect header = ctx.GetRuler().GetBounds();
        ctx.GetPlotArea().GetSeries().UpdateAll();

        if (ctx.IsVertical())
        {
            double length = Math.Max(0d, content.Height - header.Height);
            UpdateTicks(length);
            double size = Math.Min(ticks.Max(t => MeasureLabel(t)) + 8d + 3d, 200d);
            if (size > content.Width)
            {
                size = 0d;
            }
            SetBounds(new Rect(content.Right - size, content.Top, size, length));
        }
        else
        {
            double length = Math.Max(0d, content.Width - header.Width);
            UpdateTicks(length);
            double size = ctx.GetLineHeight() + 8d;
            if (size > content.Height)
            {
                size = 0d;
            }
            SetBounds(new Rect(content.Left + header.Width, content.Top, length, size));
        }
    }

    /// <summary>
    /// Works the ticks out again for the final plot bounds, after the plot area has laid out its
    /// bars for the final scale factor.
    /// </summary>
    public void ComputeTicks()
    {
        GraphCanvasRenderer ctx = GetContext();
        ctx.GetPlotArea().Layout();
        Rect plot = ctx.GetPlotArea().GetBounds();
        UpdateTicks(ctx.IsVertical() ? plot.Height : plot.Width);
    }

    /// <summary>
    /// Takes the range of the plot area's series and rounds it to ticks spaced at least two lines
    /// apart (vertical chart) or one label plus 16 apart (horizontal chart).
    /// </summary>
    private void UpdateTicks(double length)
    {
        GraphCanvasRenderer ctx = GetContext();
        ChartItemCollection series = ctx.GetPlotArea().GetSeries();
        decimal low = series.GetMinimum();
        decimal high = series.GetMaximum();

        double spacing = ctx.IsVertical()
            ? ctx.GetLineHeight() * 2d
            : Math.Max(MeasureLabel(low), MeasureLabel(high)) + 16d;
        int maxCount = spacing > 0d ? (int)Math.Floor(length / spacing) + 1 : 2;

        ticks = ComputeTickValues(low, high, maxCount);
        minValue = ticks[0];
        maxValue = ticks[ticks.Count - 1];
    }

    /// <summary>
    /// Draws a grid line across the plot area and a label in the axis band for every tick.
    /// </summary>
    public void Render(DrawingContext dc)
    {
        GraphCanvasRenderer ctx = GetContext();
        Rect plot = ctx.GetPlotArea().GetBounds();
        if (plot.Width <= 0d || plot.Height <= 0d)
        {
            return;
        }

        bool showLabels = GetBounds().Width > 0d && GetBounds().Height > 0d;
        foreach (decimal tick in ticks)
        {
            if (ctx.IsVertical())
            {
                double y = ChartHelpers.InterpolateCoordinate(tick, GetMinValue(), GetMaxValue(), plot.Top, plot.Height);
                dc.DrawLine(ctx.GetAxisPen(), new Point(plot.Left, y), new Point(plot.Right, y));
                if (showLabels)
                {
                    FormattedText text = WpfUtil.FormatText(FormatLabel(tick), ctx.GetFontFamily(), ctx.GetFontSize(), ctx.GetTextBrush(),
                        GetBounds().Width - 3d - 4d, ctx.GetLineHeight() + 4d, true);
                    dc.DrawText(text, new Point(GetBounds().Left + 3d + 4d, y - ctx.GetLineHeight() / 2d));
                }
            }
            else
            {
                double x = ChartHelpers.InterpolateValue(tick, GetMinValue(), GetMaxValue(), plot.Left, plot.Width);
                dc.DrawLine(ctx.GetAxisPen(), new Point(x, plot.Top), new Point(x, plot.Bottom));
                if (showLabels)
                {
                    string label = FormatLabel(tick);
                    FormattedText text = WpfUtil.FormatText(label, ctx.GetFontFamily(), ctx.GetFontSize(), ctx.GetTextBrush(),
                        GetBounds().Width, ctx.GetLineHeight() + 4d, true);
                    dc.DrawText(text, new Point(x - MeasureLabel(tick) / 2d, GetBounds().Top + 4d));
                }
            }
        }
    }

    /// <summary>
    /// Draws the line between the axis band and the plot area, over the plotted data.
    /// </summary>
    public void RenderAxisLine(DrawingContext dc)
    {
        GraphCanvasRenderer ctx = GetContext();
        Rect plot = ctx.GetPlotArea().GetBounds();
        if (ctx.IsVertical())
        {
            dc.DrawLine(ctx.GetGridPen(), ChartHelpers.RoundPoint(plot.TopRight), ChartHelpers.RoundPoint(plot.BottomRight));
        }
        else
        {
            dc.DrawLine(ctx.GetGridPen(), ChartHelpers.RoundPoint(plot.TopLeft), ChartHelpers.RoundPoint(plot.TopRight));
        }
    }

    /// <summary>
    /// A tick value in the format of the first series (plain when there is none).
    /// </summary>
    private string FormatLabel(decimal value)
    {
        SeriesRenderer first = GetContext().GetPlotArea().GetSeries().FirstOrDefault();
        return ContractsUtil.FormatNumber(value, first?.GetFormat() ?? ColumnFormat.NoFormat, null);
    }

    private double MeasureLabel(decimal value)
    {
        return WpfUtil.MeasureTextWidth(FormatLabel(value), GetContext().GetFontFamily(), GetContext().GetFontSize(), false);
    }
}

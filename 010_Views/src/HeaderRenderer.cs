/*
 * Lays out and draws the category labels of a chart along one axis: at the bottom of the content
 * rectangle when the context is vertical, otherwise at its left. Update must run before rendering.
 * It sizes the band from the widest label and caches that width until ResetMeasure. It also picks
 * a step so that only every step-th label and tick is drawn when they would not all fit.
 * RenderRange then draws labels and ticks for a row range, and RenderFrame draws the frame line;
 * both draw nothing while the band has zero width or height.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

internal sealed class HeaderRenderer
{
    /// <summary>
    /// Labels longer than this many characters are cut before they are measured or drawn.
    /// </summary>
    private const int MaxLabelLength = 200;

    private Rect bounds;
    private DatasetCellReader source;
    private GraphCanvasRenderer context;
    /// <summary>
    /// Null means not measured yet; ResetMeasure clears it so the next Update measures again.
    /// </summary>
    private double? maxTextWidth;
    private string name = string.Empty;
    /// <summary>
    /// Only every step-th row is drawn; UpdateStep sets this and it starts at 1.
    /// </summary>
    private int step = 1;

    public HeaderRenderer(GraphCanvasRenderer context)
    {
        SetContext(context);
    }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    public Rect GetBounds()
    {
        return bounds;
    }

    public void SetBounds(Rect value)
    {
        bounds = value;
    }

    public DatasetCellReader GetSource()
    {
        return source;
    }

    public void SetSource(DatasetCellReader value)
    {
        source = value;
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
    /// The width starts at 20, so an empty or narrow source still yields a band. Rows are sampled
    /// with the current step, which is the one left by the previous Update, because Update lays out
    /// before it calls UpdateStep.
    /// </summary>
    private double MeasureMaxTextWidth()
    {
        if (!maxTextWidth.HasValue)
        {
            maxTextWidth = 20d;
            if (GetSource() != null)
            {
                for (int row = 0; row <= GetSource().GetRowCount() - 1; row += step)
                {
                    string text = GetSource().GetCellText(row);
                    if (text.Length > MaxLabelLength)
                    {
                        text = text.Substring(0, MaxLabelLength);
                    }

                    double width = WpfUtil.MeasureTextWidth(text, GetContext().GetFontFamily(), GetContext().GetFontSize(), false);
                    if (width > maxTextWidth.Value)
                    {
                        maxTextWidth = width;
                    }
                }
            }
        }
        return maxTextWidth.Value;
    }

    /// <summary>
    /// Doubles step until the range fits. Example: a line height of 12 gives a slot of 14, and a
    /// plot 140 high holds 10 slots. Rows 0..49 are 50; 50/2=25 and 50/4=12 are still too many, and
    /// 50/8=6 fits, so step becomes 8. Integer division drives visible down to 0, so the loop also
    /// ends when capacity is 0.
    /// </summary>
    private void UpdateStep(int first, int last)
    {
        double slot = GetContext().GetLineHeight() + 2d;
        Rect plot = GetContext().GetPlotArea().GetBounds();
        int capacity = (int)Math.Floor((GetContext().IsVertical() ? plot.Width : plot.Height) / slot);
        int count = last - first + 1;
        int visible = count;

        step = 1;
        while (visible > capacity)
        {
            step *= 2;
            visible = count / step;
        }
    }

    public void RenderRange(DrawingContext dc, int first, int last)
    {
        // No source or no rows means there is nothing to draw.
        if (GetSource() == null || GetSource().GetRowCount() <= 0)
        {
            return;
        }
        if (GetBounds().Width > 0d && GetBounds().Height > 0d)
        {
            DrawLabels(dc, first, last);
            DrawTicks(dc, first, last);
        }
    }

    public void RenderFrame(DrawingContext dc)
    {
        if (GetBounds().Width > 0d && GetBounds().Height > 0d)
        {
            if (GetContext().IsVertical())
            {
                DrawVerticalFrame(dc);
            }
            else
            {
                DrawHorizontalFrame(dc);
            }
        }
    }

    public void ResetMeasure()
    {
        maxTextWidth = null;
    }

    private void DrawVerticalFrame(DrawingContext dc)
    {
        dc.DrawLine(GetContext().GetGridPen(),
            ChartHelpers.RoundPoint(GetBounds().TopLeft),
            ChartHelpers.RoundPoint(GetContext().GetPlotArea().GetBounds().BottomRight));
    }

    private void DrawHorizontalFrame(DrawingContext dc)
    {
        Rect plot = GetContext().GetPlotArea().GetBounds();
        dc.DrawLine(GetContext().GetGridPen(),
            ChartHelpers.RoundPoint(plot.TopLeft),
            ChartHelpers.RoundPoint(plot.BottomLeft));
    }

    private void DrawLabels(DrawingContext dc, int first, int last)
    {
        for (int index = first; index <= last; index += step)
        {
            DrawLabel(dc, index, first, GetContext().GetTextBrush(), null);
        }
    }

    /// <summary>
    /// A non-null background paints a rectangle behind the text and switches the text from thin to
    /// normal weight.
    /// </summary>
    public void DrawLabel(DrawingContext dc, int index, int first, Brush foreground, Brush background)
    {
        if (GetContext().IsVertical())
        {
            DrawVerticalLabel(dc, index, first, foreground, background);
        }
        else
        {
            DrawHorizontalLabel(dc, index, first, foreground, background);
        }
    }

    private void DrawVerticalLabel(DrawingContext dc, int index, int first, Brush foreground, Brush background)
    {
        if (GetSource() == null)
        {
            return;
        }

        string text = GetSource().GetCellText(index);
        if (text.Length > MaxLabelLength)
        {
            text = text.Substring(0, MaxLabelLength);
        }

        GraphCanvasRenderer ctx = GetContext();
        Rect area = GetBounds();
        double lineHeight = ctx.GetLineHeight();
        // Subtracting half a line height centres the label on the index's coordinate; the label is
        // skipped once it lies past the plot's right edge.
        double x = ChartHelpers.IndexToCoordinate(index, first, area.Left + ctx.GetHalfScaleFactor(), ctx.GetScaleFactor()) - lineHeight / 2d;

        if (x - lineHeight / 2d > ctx.GetPlotArea().GetBounds().Right)
        {
            return;
        }

        if (background != null)
        {
            dc.DrawRectangle(background, null, new Rect(x - 2d, area.Top + 1d, lineHeight + 4d, area.Height));
        }

        // Rotating 270 degrees about the label's origin makes the text run upward from the band's
        // bottom, so its width limit becomes the band height less 7.
        dc.PushTransform(new RotateTransform(270d, x, area.Bottom));

        FormattedText formatted = WpfUtil.FormatText(text, ctx.GetFontFamily(), ctx.GetFontSize(), foreground,
            area.Height - 7d, lineHeight + 4d, true);
        formatted.SetFontWeight(background == null ? FontWeights.Thin : FontWeights.Normal);

        dc.DrawText(formatted, new Point(x, area.Bottom));
        dc.Pop();
    }

    private void DrawHorizontalLabel(DrawingContext dc, int index, int first, Brush foreground, Brush background)
    {
        if (GetSource() == null)
        {
            return;
        }

        string text = GetSource().GetCellText(index);
        if (text.Length > MaxLabelLength)
        {
            text = text.Substring(0, MaxLabelLength);
        }

        GraphCanvasRenderer ctx = GetContext();
        Rect plot = ctx.GetPlotArea().GetBounds();
        double lineHeight = ctx.GetLineHeight();
        // Same centring as the vertical case, but along y from the plot's top and with no
        // rotation.
        double y = ChartHelpers.IndexToCoordinate(index, first, plot.Top + ctx.GetHalfScaleFactor(), ctx.GetScaleFactor()) - lineHeight / 2d;

        if (y - lineHeight / 2d > ctx.GetPlotArea().GetBounds().Bottom)
        {
            return;
        }

        if (background != null)
        {
            dc.DrawRectangle(background, null, new Rect(GetBounds().Left + 1d, y - 2d, GetBounds().Width, lineHeight + 4d));
        }

        FormattedText formatted = WpfUtil.FormatText(text, ctx.GetFontFamily(), ctx.GetFontSize(), foreground,
            GetBounds().Width - 3d - 4d, lineHeight + 4d, true);
        formatted.SetFontWeight(background == null ? FontWeights.Thin : FontWeights.Normal);

        // x sits 4 in from the band's Left.
        dc.DrawText(formatted, new Point(GetBounds().Left + 4d, y));
    }

    private void DrawTicks(DrawingContext dc, int first, int last)
    {
        for (int index = first; index <= last; index += step)
        {
            if (GetContext().IsVertical())
            {
                DrawVerticalTick(dc, index, first);
            }
            else
            {
                DrawHorizontalTick(dc, index, first);
            }
        }
    }

    private void DrawVerticalTick(DrawingContext dc, int index, int first)
    {
        double x = ChartHelpers.IndexToCoordinate(index, first, GetBounds().Left + GetContext().GetHalfScaleFactor(), GetContext().GetScaleFactor());
        if (x > GetContext().GetPlotArea().GetBounds().Right)
        {
            return;
        }
        // A 3-unit tick hangs down from the band's top edge at the index's coordinate.
        dc.DrawLine(GetContext().GetGridPen(), new Point(x, GetBounds().Top), new Point(x, GetBounds().Top + 3d));
    }

    private void DrawHorizontalTick(DrawingContext dc, int index, int first)
    {
        double y = ChartHelpers.IndexToCoordinate(index, first, GetContext().GetPlotArea().GetBounds().Top + GetContext().GetHalfScaleFactor(), GetContext().GetScaleFactor());
        if (y > GetContext().GetPlotArea().GetBounds().Bottom)
        {
            return;
        }
        // A 3-unit tick ends at the band's right edge, next to the plot.
        dc.DrawLine(GetContext().GetGridPen(), new Point(GetBounds().Right - 3d, y), new Point(GetBounds().Right, y));
    }

    /// <summary>
    /// Layout runs first so the band's bounds are current; the step depends only on the plot area
    /// and the range.
    /// </summary>
    public void Update(int first, int last)
    {
        if (GetContext().IsVertical())
        {
            LayoutAtBottom();
        }
        else
        {
            LayoutAtLeft();
        }
        UpdateStep(first, last);
    }

    private void LayoutAtBottom()
    {
        // Band thickness is the widest label plus 8 and 3 units of padding, capped at 200; for
        // example, a 120-wide label gives 131. If that exceeds the content height, the band
        // collapses to 0, and the render methods draw nothing.
        double size = MeasureMaxTextWidth() + 8d + 3d;
        if (size > 200d)
        {
            size = 200d;
        }

        Rect content = GetContext().GetContentRect();
        if (size > content.Height)
        {
            size = 0d;
        }
        SetBounds(new Rect(content.Left, content.Bottom - size, content.Width, size));
    }

    private void LayoutAtLeft()
    {
        // Same sizing as LayoutAtBottom, but checked against the content width, with the band
        // along the left edge at full content height.
        double size = MeasureMaxTextWidth() + 8d + 3d;
        if (size > 200d)
        {
            size = 200d;
        }

        Rect content = GetContext().GetContentRect();
        if (size > content.Width)
        {
            size = 0d;
        }
        SetBounds(new Rect(content.Left, content.Top, size, content.Height));
    }
}

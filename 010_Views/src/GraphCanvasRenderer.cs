using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ChartStyleMode = Morph.CSContracts.ChartStyle;
using SeriesDataSource = Morph.CSContracts.BarCompositionType;
using SeriesKind = Morph.CSContracts.SeriesStyle;

/// <summary>
/// Renders a chart with its axis, header and plot area, a cursor line and the values under the mouse.
/// </summary>
internal sealed class GraphCanvasRenderer
{
    private ChartStyleMode _orientation;
    private SeriesDataSource _seriesData;
    private PlotArea _plotArea;
    private HeaderRenderer _ruler;
    private ChartAxis _zoomController;

    private Color _backgroundColor;
    private Color _gridColor;
    private Color _axisColor;
    private Color _textColor;
    private Color _highlightColor;
    private Color _cursorColor;

    private Rect _contentRect;
    private Rect _controlRect;

    private SolidColorBrush _backgroundBrush;
    private SolidColorBrush _gridBrush;
    private SolidColorBrush _axisBrush;
    private SolidColorBrush _textBrush;
    private SolidColorBrush _highlightBrush;
    private SolidColorBrush _cursorBrush;

    private Pen _gridPen;
    private Pen _axisPen;
    private Pen _cursorPen;

    private double _scaleFactor;
    private bool _isIntegerStep;

    private int _minimumStep;
    private int _pageSize;
    private int _rangeMinimum;
    private int _rangeMaximum;
    private bool _isActive;
    private double _lineHeight;
    private string _fontFamily = ResourceStrings.ResolveString(548664302);
    private double _fontSize = 11.5;
    private string _displayText = string.Empty;

    public GraphCanvasRenderer()
    {
        // The plot area, header and axis are created first and each is handed this renderer, so
        // they can read its bounds, range and pens.
        SetPlotArea(new PlotArea(this));
        SetRuler(new HeaderRenderer(this));
        SetZoomController(new ChartAxis(this));

        // Colors are set before the brushes below, because each brush is built from the color
        // current at that moment. Changing a color later only stores it and does not rebuild its
        // brush or pen.
        SetBackgroundColor(Colors.White);
        SetGridColor(Colors.Gray);
        SetAxisColor(Colors.Gainsboro);
        SetTextColor(Colors.Black);
        SetHighlightColor(Colors.White);
        SetCursorColor(Colors.Red);

        // Brushes and pens are built once here. The pens draw one pixel wide with the grid, axis
        // and cursor brushes.
        SetBackgroundBrush(new(GetBackgroundColor()));
        SetGridBrush(new(GetGridColor()));
        SetAxisBrush(new(GetAxisColor()));
        SetTextBrush(new(GetTextColor()));
        SetHighlightBrush(new(GetHighlightColor()));
        SetCursorBrush(new(GetCursorColor()));

        SetGridPen(new(GetGridBrush(), 1));
        SetAxisPen(new(GetAxisBrush(), 1));
        SetCursorPen(new(GetCursorBrush(), 1));

        // With whole steps on and a minimum of 3, ArrangeLayout never leaves fewer than 3 pixels
        // per sample, even when many samples must share little space.
        SetIntegerStep(true);
        SetMinimumStep(3);

        // The line height is measured once from the font set at this point. Later calls to
        // SetFontFamily or SetFontSize do not update it.
        SetLineHeight(WpfUtil.CalculateTextLineHeight(GetFontFamily(), GetFontSize()));
    }

    #region Design Properties

    /// <summary>
    /// Gets the orientation of the chart.
    /// </summary>
    public ChartStyleMode GetOrientation()
    {
        return _orientation;
    }
    /// <summary>
    /// Sets the orientation of the chart.
    /// </summary>
    public void SetOrientation(ChartStyleMode value)
    {
        _orientation = value;
    }

    /// <summary>
    /// Gets the series data.
    /// </summary>
    public SeriesDataSource GetSeriesData()
    {
        return _seriesData;
    }
    /// <summary>
    /// Sets the series data.
    /// </summary>
    public void SetSeriesData(SeriesDataSource value)
    {
        _seriesData = value;
    }

    public PlotArea GetPlotArea()
    {
        return _plotArea;
    }
    private void SetPlotArea(PlotArea value)
    {
        _plotArea = value;
    }

    public HeaderRenderer GetRuler()
    {
        return _ruler;
    }
    private void SetRuler(HeaderRenderer value)
    {
        _ruler = value;
    }

    public ChartAxis GetZoomController()
    {
        return _zoomController;
    }
    private void SetZoomController(ChartAxis value)
    {
        _zoomController = value;
    }

    /// <summary>
    /// Gets the background color of the control.
    /// </summary>
    public Color GetBackgroundColor()
    {
        return _backgroundColor;
    }
    /// <summary>
    /// Sets the background color of the control.
    /// </summary>
    public void SetBackgroundColor(Color value)
    {
        _backgroundColor = value;
    }
    /// <summary>
    /// Gets the color of the grid.
    /// </summary>
    public Color GetGridColor()
    {
        return _gridColor;
    }
    /// <summary>
    /// Sets the color of the grid.
    /// </summary>
    public void SetGridColor(Color value)
    {
        _gridColor = value;
    }
    /// <summary>
    /// Gets the color of the axis.
    /// </summary>
    public Color GetAxisColor()
    {
        return _axisColor;
    }
    /// <summary>
    /// Sets the color of the axis.
    /// </summary>
    public void SetAxisColor(Color value)
    {
        _axisColor = value;
    }
    /// <summary>
    /// Gets the color of the text.
    /// </summary>
    public Color GetTextColor()
    {
        return _textColor;
    }
    /// <summary>
    /// Sets the color of the text.
    /// </summary>
    public void SetTextColor(Color value)
    {
        _textColor = value;
    }
    /// <summary>
    /// Gets the highlight color.
    /// </summary>
    public Color GetHighlightColor()
    {
        return _highlightColor;
    }
    /// <summary>
    /// Sets the highlight color.
    /// </summary>
    public void SetHighlightColor(Color value)
    {
        _highlightColor = value;
    }
    /// <summary>
    /// Gets the color of the cursor line.
    /// </summary>
    public Color GetCursorColor()
    {
        return _cursorColor;
    }
    /// <summary>
    /// Sets the color of the cursor line.
    /// </summary>
    public void SetCursorColor(Color value)
    {
        _cursorColor = value;
    }

    /// <summary>
    /// Gets the font family.
    /// </summary>
    public string GetFontFamily()
    {
        return _fontFamily;
    }
    /// <summary>
    /// Sets the font family.
    /// </summary>
    public void SetFontFamily(string value)
    {
        _fontFamily = value;
    }
    /// <summary>
    /// Gets the font size.
    /// </summary>
    public double GetFontSize()
    {
        return _fontSize;
    }
    /// <summary>
    /// Sets the font size.
    /// </summary>
    public void SetFontSize(double value)
    {
        _fontSize = value;
    }

    /// <summary>
    /// Gets the inner drawing bounds of the control.
    /// </summary>
    public Rect GetContentRect()
    {
        return _contentRect;
    }
    /// <summary>
    /// Sets the inner drawing bounds of the control.
    /// </summary>
    public void SetContentRect(Rect value)
    {
        _contentRect = value;
    }
    /// <summary>
    /// Gets the outer drawing bounds of the control.
    /// </summary>
    public Rect GetControlRect()
    {
        return _controlRect;
    }
    /// <summary>
    /// Sets the outer drawing bounds of the control.
    /// </summary>
    public void SetControlRect(Rect value)
    {
        _controlRect = value;
    }

    /// <summary>
    /// Gets the background brush of the control.
    /// </summary>
    public SolidColorBrush GetBackgroundBrush()
    {
        return _backgroundBrush;
    }
    private void SetBackgroundBrush(SolidColorBrush value)
    {
        _backgroundBrush = value;
    }
    /// <summary>
    /// Gets the brush of the grid.
    /// </summary>
    public SolidColorBrush GetGridBrush()
    {
        return _gridBrush;
    }
    private void SetGridBrush(SolidColorBrush value)
    {
        _gridBrush = value;
    }
    /// <summary>
    /// Gets the brush of the axis.
    /// </summary>
    public SolidColorBrush GetAxisBrush()
    {
        return _axisBrush;
    }
    private void SetAxisBrush(SolidColorBrush value)
    {
        _axisBrush = value;
    }
    /// <summary>
    /// Gets the brush of the text.
    /// </summary>
    public SolidColorBrush GetTextBrush()
    {
        return _textBrush;
    }
    private void SetTextBrush(SolidColorBrush value)
    {
        _textBrush = value;
    }
    /// <summary>
    /// Gets the highlight brush.
    /// </summary>
    public SolidColorBrush GetHighlightBrush()
    {
        return _highlightBrush;
    }
    private void SetHighlightBrush(SolidColorBrush value)
    {
        _highlightBrush = value;
    }
    /// <summary>
    /// Gets the brush of the cursor line.
    /// </summary>
    public SolidColorBrush GetCursorBrush()
    {
        return _cursorBrush;
    }
    private void SetCursorBrush(SolidColorBrush value)
    {
        _cursorBrush = value;
    }

    /// <summary>
    /// Gets the grid pen.
    /// </summary>
    public Pen GetGridPen()
    {
        return _gridPen;
    }
    private void SetGridPen(Pen value)
    {
        _gridPen = value;
    }
    /// <summary>
    /// Gets the axis pen.
    /// </summary>
    public Pen GetAxisPen()
    {
        return _axisPen;
    }
    private void SetAxisPen(Pen value)
    {
        _axisPen = value;
    }
    /// <summary>
    /// Gets the cursor line pen.
    /// </summary>
    public Pen GetCursorPen()
    {
        return _cursorPen;
    }
    private void SetCursorPen(Pen value)
    {
        _cursorPen = value;
    }

    /// <summary>
    /// Gets the scale factor.
    /// </summary>
    public double GetScaleFactor()
    {
        return _scaleFactor;
    }
    /// <summary>
    /// Sets the scale factor.
    /// </summary>
    public void SetScaleFactor(double value)
    {
        _scaleFactor = value;
    }
    /// <summary>
    /// Gets a value indicating whether the scale factor is rounded to whole steps.
    /// </summary>
    public bool IsIntegerStep()
    {
        return _isIntegerStep;
    }
    /// <summary>
    /// Sets a value indicating whether the scale factor is rounded to whole steps.
    /// </summary>
    public void SetIntegerStep(bool value)
    {
        _isIntegerStep = value;
    }
    /// <summary>
    /// Gets the minimum step.
    /// </summary>
    public int GetMinimumStep()
    {
        return _minimumStep;
    }
    /// <summary>
    /// Sets the minimum step.
    /// </summary>
    public void SetMinimumStep(int value)
    {
        _minimumStep = value;
    }
    /// <summary>
    /// Gets the page size.
    /// </summary>
    public int GetPageSize()
    {
        return _pageSize;
    }
    /// <summary>
    /// Sets the page size.
    /// </summary>
    public void SetPageSize(int value)
    {
        _pageSize = value;
    }
    /// <summary>
    /// Gets the first visible index.
    /// </summary>
    public int GetRangeMinimum()
    {
        return _rangeMinimum;
    }
    /// <summary>
    /// Sets the first visible index.
    /// </summary>
    public void SetRangeMinimum(int value)
    {
        _rangeMinimum = value;
    }
    /// <summary>
    /// Gets the last visible index.
    /// </summary>
    public int GetRangeMaximum()
    {
        return _rangeMaximum;
    }
    /// <summary>
    /// Sets the last visible index.
    /// </summary>
    public void SetRangeMaximum(int value)
    {
        _rangeMaximum = value;
    }
    /// <summary>
    /// Gets a value indicating whether the chart is drawn.
    /// </summary>
    public bool IsActive()
    {
        return _isActive;
    }
    /// <summary>
    /// Sets a value indicating whether the chart is drawn.
    /// </summary>
    public void SetActive(bool value)
    {
        _isActive = value;
    }

    /// <summary>
    /// Gets the text shown when the chart is not drawn.
    /// </summary>
    public string GetDisplayText()
    {
        return _displayText;
    }
    /// <summary>
    /// Sets the text shown when the chart is not drawn.
    /// </summary>
    public void SetDisplayText(string value)
    {
        _displayText = value;
    }
    /// <summary>
    /// Gets the text line height.
    /// </summary>
    public double GetLineHeight()
    {
        return _lineHeight;
    }
    private void SetLineHeight(double value)
    {
        _lineHeight = value;
    }

    #endregion

    #region External Operations

    /// <summary>
    /// Draws the chart, or the display text when the chart is not active.
    /// </summary>
    public void Render(DrawingContext drawingContext)
    {
        // The whole control area is filled first, so the inactive state also clears what was drawn
        // before.
        drawingContext.DrawRectangle(GetBackgroundBrush(), null, GetControlRect());

        if (!IsActive())
        {
            if (!string.IsNullOrEmpty(GetDisplayText()))
            {
                // The text box is 10 smaller in each direction to leave a 5 pixel margin on every
                // side of the content area.
                FormattedText text = WpfUtil.FormatText(
                    GetDisplayText(), GetFontFamily(), GetFontSize(), false, false,
                    GetContentRect().Width - 10, GetContentRect().Height - 10, TextAlignment.Center, GetTextBrush(), true);
                Point point = new Point(GetContentRect().Left + 5, GetContentRect().Top + 5);
                drawingContext.DrawText(text, point);
            }
            return;
        }

        // Order matters because later calls paint over earlier ones. The axis, header labels and
        // series come first, and the axis line and header frame are drawn last so they stay
        // visible over the plotted data.
        GetZoomController().Render(drawingContext);
        GetRuler().RenderRange(drawingContext, GetRangeMinimum(), GetRangeMaximum());
        GetPlotArea().Render(drawingContext, GetRangeMinimum(), GetRangeMaximum());
        GetZoomController().RenderAxisLine(drawingContext);
        GetRuler().RenderFrame(drawingContext);
    }

    #endregion

    #region Cursor Methods

    /// <summary>
    /// Draws the cursor line at the supplied position.
    /// </summary>
    public void DrawCursor(DrawingContext drawingContext, double posX, double posY)
    {
        // In a vertical chart the samples run left to right, so only the X position is used.
        // Otherwise the samples run top to bottom and only Y is used.
        if (IsVertical())
        {
            DrawVerticalCursor(drawingContext, posX);
            return;
        }

        DrawHorizontalCursor(drawingContext, posY);
    }

    /// <summary>
    /// Draws a vertical cursor line at the index under the supplied horizontal position.
    /// </summary>
    private void DrawVerticalCursor(DrawingContext drawingContext, double posX)
    {
        // The index is clamped to the visible range, so a pointer beyond the last visible sample
        // still snaps to the nearest visible one.
        int index = ChartHelpers.CoordinateToIndex(posX, GetRangeMinimum(), GetPlotArea().GetBounds().Left, GetScaleFactor(), GetSampleCount());

        if (index < GetRangeMinimum())
        {
            index = GetRangeMinimum();
        }
        else if (index > GetRangeMaximum())
        {
            index = GetRangeMaximum();
        }

        // Half a step is added to the plot edge so the line sits in the middle of the sample's
        // slot, not on its leading edge.
        double pixel = ChartHelpers.IndexToCoordinate(index, GetRangeMinimum(), GetPlotArea().GetBounds().Left + GetHalfScaleFactor(), GetScaleFactor());

        // The line and label are skipped when the computed pixel falls outside the plot area, both
        // edges included.
        if (!NumberUtil.IsBetween(pixel, GetPlotArea().GetBounds().Left, GetPlotArea().GetBounds().Right, true, true))
        {
            return;
        }

        drawingContext.DrawLine(GetCursorPen(), new Point(pixel, GetPlotArea().GetBounds().Top), new Point(pixel, GetPlotArea().GetBounds().Bottom));

        GetRuler().DrawLabel(drawingContext, index, GetRangeMinimum(), GetHighlightBrush(), GetCursorBrush());
    }
    /// <summary>
    /// Draws a horizontal cursor line at the index under the supplied vertical position.
    /// </summary>
    private void DrawHorizontalCursor(DrawingContext drawingContext, double posY)
    {
        // This is the same as the vertical cursor, with Y and the plot's top edge in place of X
        // and the left edge.
        int index = ChartHelpers.CoordinateToIndex(posY, GetRangeMinimum(), GetPlotArea().GetBounds().Top, GetScaleFactor(), GetSampleCount());

        if (index < GetRangeMinimum())
        {
            index = GetRangeMinimum();
        }
        else if (index > GetRangeMaximum())
        {
            index = GetRangeMaximum();
        }

        double pixel = ChartHelpers.IndexToCoordinate(index, GetRangeMinimum(), GetPlotArea().GetBounds().Top + GetHalfScaleFactor(), GetScaleFactor());

        if (!NumberUtil.IsBetween(pixel, GetPlotArea().GetBounds().Top, GetPlotArea().GetBounds().Bottom, true, true))
        {
            return;
        }

        drawingContext.DrawLine(GetCursorPen(), new Point(GetPlotArea().GetBounds().Left, pixel), new Point(GetPlotArea().GetBounds().Right, pixel));

        GetRuler().DrawLabel(drawingContext, index, GetRangeMinimum(), GetHighlightBrush(), GetCursorBrush());
    }

    #endregion

    #region Mouse Operations

    /// <summary>
    /// Gets all visible data series values at the specified position.
    /// </summary>
    public List<Tuple<string, Color, string>> GetTooltipEntries(double posX, double posY)
    {
        if (!IsVertical())
        {
            return GetHorizontalEntries(posX, posY);
        }

        return GetVerticalEntries(posX, posY);
    }

    /// <summary>
    /// Gets all visible data series values at the specified position for vertical data visualization.
    /// </summary>
    public List<Tuple<string, Color, string>> GetVerticalEntries(double posX, double posY)
    {
        List<Tuple<string, Color, string>> items = new();

        // Nothing is returned when there are no samples (including when the chart is inactive) or
        // when the pointer is outside the plot area. The position is cut to whole pixels for this
        // test.
        if (GetSampleCount() > 0 && GetPlotArea().GetBounds().Contains((int)posX, (int)posY))
        {
            // simple lock-on cursor tolerance
            Rect bounds = GetPlotArea().GetBounds();
            // The values 3 pixels to either side of the pointer form a band. A line or point
            // series is listed when its value falls inside that band, so the pointer does not need
            // to hit an exact pixel.
            decimal from = ChartHelpers.ReverseInterpolateFromEnd(posY + 3, bounds.Top, bounds.Height, GetZoomController().GetMinValue(), GetZoomController().GetMaxValue());
            decimal to = ChartHelpers.ReverseInterpolateFromEnd(posY - 3, bounds.Top, bounds.Height, GetZoomController().GetMinValue(), GetZoomController().GetMaxValue());
            decimal mouseValue = ChartHelpers.ReverseInterpolateFromEnd(posY, bounds.Top, bounds.Height, GetZoomController().GetMinValue(), GetZoomController().GetMaxValue());

            // The index is not clamped to the visible range here, unlike in the cursor methods.
            int index = ChartHelpers.CoordinateToIndex(posX, GetRangeMinimum(), bounds.Left, GetScaleFactor(), GetSampleCount());

            foreach (SeriesRenderer dataSeries in GetPlotArea().GetSeries())
            {
                // A series with no value at this index is left out of the list.
                decimal? value = dataSeries.GetData().GetNumberValue(index);
                if (!value.HasValue)
                {
                    continue;
                }

                // A bar is hit when the value under the pointer lies between zero and the bar's
                // value. Other kinds use the tolerance band.
                bool isWithinYDimension = dataSeries.GetKind() == SeriesKind.Bar
                    ? NumberUtil.IsBetween(mouseValue, decimal.Zero, value.Value, true, true)
                    : NumberUtil.IsBetween(value.Value, from, to, true, true);

                bool isWithinXDimension = true;

                if (dataSeries.GetKind() == SeriesKind.Bar)
                {
                    double xposition = dataSeries.GetBarOffsetX(index, GetRangeMinimum());
                    double width = dataSeries.GetBarWidth();
                    // The minus 1 keeps the pixel right after the bar out of the hit test, so two
                    // bars that touch are never both hit.
                    isWithinXDimension = NumberUtil.IsBetween(posX, xposition, xposition + width - 1, true, true);
                }

                if (isWithinYDimension && isWithinXDimension)
                {
                    // The value is truncated before formatting, so the tooltip shows the truncated
                    // value, not the raw one.
                    decimal truncated = NumberUtil.TruncateDecimal(value.Value);

                    items.Add(new Tuple<string, Color, string>(
                        dataSeries.Name,
                        dataSeries.GetColor(),
                        ContractsUtil.FormatNumber(truncated, dataSeries.GetFormat().GetValueOrDefault(), null)));
                }
            }

            // when values were picked up and the header is hidden, add the header label
            if (items.Count > 0 && GetRuler().GetBounds().Height == 0)
            {
                // The header label comes last and has a transparent color, so it carries no series
                // swatch. It is added only when the header takes no height, which means its label
                // would not otherwise be on screen.
                items.Add(new Tuple<string, Color, string>(
                    GetRuler().Name,
                    Colors.Transparent,
                    GetRuler().GetSource().GetCellText(index)));
            }
        }

        return items;
    }

    /// <summary>
    /// Gets all visible data series values at the specified position for horizontal data visualization.
    /// </summary>
    public List<Tuple<string, Color, string>> GetHorizontalEntries(double posX, double posY)
    {
        List<Tuple<string, Color, string>> items = new();

        if (GetSampleCount() > 0 && GetPlotArea().GetBounds().Contains((int)posX, (int)posY))
        {
            // simple lock-on cursor tolerance
            Rect bounds = GetPlotArea().GetBounds();
            // This mirrors the vertical case with the axes swapped: values come from X, and the
            // sample index comes from Y.
            decimal from = ChartHelpers.ReverseInterpolateFromStart(posX - 3, bounds.Left, bounds.Width, GetZoomController().GetMinValue(), GetZoomController().GetMaxValue());
            decimal to = ChartHelpers.ReverseInterpolateFromStart(posX + 3, bounds.Left, bounds.Width, GetZoomController().GetMinValue(), GetZoomController().GetMaxValue());

            decimal mouseValue = ChartHelpers.ReverseInterpolateFromStart(posX, bounds.Left, bounds.Width, GetZoomController().GetMinValue(), GetZoomController().GetMaxValue());

            int index = ChartHelpers.CoordinateToIndex(posY, GetRangeMinimum(), bounds.Top, GetScaleFactor(), GetSampleCount());

            foreach (SeriesRenderer dataSeries in GetPlotArea().GetSeries())
            {
                decimal? value = dataSeries.GetData().GetNumberValue(index);
                if (!value.HasValue)
                {
                    continue;
                }

                bool isWithinXDimension = dataSeries.GetKind() == SeriesKind.Bar
                    ? NumberUtil.IsBetween(mouseValue, decimal.Zero, value.Value, true, true)
                    : NumberUtil.IsBetween(value.Value, from, to, true, true);

                bool isWithinYDimension = true;

                if (dataSeries.GetKind() == SeriesKind.Bar)
                {
                    double yposition = dataSeries.GetBarOffsetY(index, GetRangeMinimum());
                    // GetBarWidth is used as the bar's thickness along Y in this orientation.
                    double height = dataSeries.GetBarWidth();
                    isWithinYDimension = NumberUtil.IsBetween(posY, yposition, yposition + height - 1, true, true);
                }

                if (isWithinXDimension && isWithinYDimension)
                {
                    decimal truncated = NumberUtil.TruncateDecimal(value.Value);

                    items.Add(new Tuple<string, Color, string>(
                        dataSeries.Name,
                        dataSeries.GetColor(),
                        ContractsUtil.FormatNumber(truncated, dataSeries.GetFormat().GetValueOrDefault(), null)));
                }
            }

            // when values were picked up and the header is hidden, add the header label
            if (items.Count > 0 && GetRuler().GetBounds().Width == 0)
            {
                // Here the hidden-header test uses width, because in this orientation the header
                // sits beside the plot area.
                items.Add(new Tuple<string, Color, string>(
                    GetRuler().Name,
                    Colors.Transparent,
                    GetRuler().GetSource().GetCellText(index)));
            }
        }

        return items;
    }

    #endregion

    #region Layout Operations

    /// <summary>
    /// Performs the layout operation.
    /// </summary>
    /// <param name="arrangeSize">The size to arrange to.</param>
    public void ArrangeLayout(Size arrangeSize)
    {
        // Example: an arrange size of 400 by 300 gives a content area of (5, 5, 390, 290). Sizes
        // under 10 give a content area of zero.
        SetControlRect(new Rect(0, 0, arrangeSize.Width, arrangeSize.Height));

        double internalWidth = arrangeSize.Width - 10;
        if (internalWidth < 0) internalWidth = 0;

        double internalHeight = arrangeSize.Height - 10;
        if (internalHeight < 0) internalHeight = 0;

        SetContentRect(new Rect(5, 5, internalWidth, internalHeight));

        // With an empty content area the method stops early. The plot bounds, scale factor and
        // ticks keep their previous values.
        if (GetContentRect().Width == 0 || GetContentRect().Height == 0)
        {
            return;
        }

        // The header and axis must be measured first, because their bounds are subtracted below to
        // size the plot area.
        GetRuler().Update(GetRangeMinimum(), GetRangeMaximum());
        GetZoomController().Layout();

        double viewBoundWidth;
        if (!IsVertical())
        {
            // When not vertical, the header takes width on the left and the axis takes height.
            // When vertical, the two swap.
            viewBoundWidth = GetContentRect().Width - GetRuler().GetBounds().Width;
        }
        else
        {
            viewBoundWidth = GetContentRect().Width - GetZoomController().GetBounds().Width;
        }

        double viewBoundHeight;
        if (!IsVertical())
        {
            viewBoundHeight = GetContentRect().Height - GetZoomController().GetBounds().Height;
        }
        else
        {
            viewBoundHeight = GetContentRect().Height - GetRuler().GetBounds().Height;
        }

        if (viewBoundWidth < 0) viewBoundWidth = 0;
        if (viewBoundHeight < 0) viewBoundHeight = 0;

        double viewBoundLeft;
        if (!IsVertical())
        {
            viewBoundLeft = GetRuler().GetBounds().Right;
        }
        else
        {
            viewBoundLeft = GetContentRect().Left;
        }

        double viewBoundTop;
        // The top edge tests IsHorizontal, while the other edges test IsVertical. Only a
        // horizontal chart places the plot area below the axis.
        if (!IsHorizontal())
        {
            viewBoundTop = GetContentRect().Top;
        }
        else
        {
            viewBoundTop = GetZoomController().GetBounds().Bottom;
        }

        GetPlotArea().SetBounds(new Rect(viewBoundLeft, viewBoundTop, viewBoundWidth, viewBoundHeight));

        // With no header source or no samples, the scale factor keeps its previous value.
        if (GetRuler().GetSource() is not null && GetRuler().GetSource().GetRowCount() > 0)
        {
            // Example: a plot area 350 wide with 100 samples in a vertical chart gives 3.5 pixels
            // per sample.
            SetScaleFactor((IsVertical() ? viewBoundWidth : viewBoundHeight) / GetRuler().GetSource().GetRowCount());
        }

        if (IsIntegerStep())
        {
            // Casting to int truncates. In the example above, 3.5 becomes 3, and 1.2 becomes 1,
            // which is then raised to the minimum step of 3.
            SetScaleFactor((int)GetScaleFactor());
            if (GetScaleFactor() < GetMinimumStep())
            {
                SetScaleFactor(GetMinimumStep());
            }
        }

        // Ticks are computed last, after the plot bounds and scale factor they may depend on are
        // final.
        GetZoomController().ComputeTicks();
    }

    /// <summary>
    /// Clears the data series and the header measurements.
    /// </summary>
    public void ClearSeries()
    {
        // Header measurements are reset together with the series, so the next layout measures the
        // header again.
        GetPlotArea().GetSeries().Clear();
        GetRuler().ResetMeasure();
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Gets half of the scale factor.
    /// </summary>
    public double GetHalfScaleFactor()
    {
        return GetScaleFactor() / 2;
    }

    /// <summary>
    /// Gets the number of samples, or zero when the chart is not active.
    /// </summary>
    public int GetSampleCount()
    {
        // Returning zero while inactive makes the tooltip methods return empty lists.
        if (!IsActive() || GetRuler().GetSource() == null)
        {
            return 0;
        }

        return GetRuler().GetSource().GetRowCount();
    }

    /// <summary>
    /// Gets a value indicating whether the chart is rendered vertically.
    /// </summary>
    public bool IsVertical()
    {
        return GetOrientation() == ChartStyleMode.Vertical;
    }

    /// <summary>
    /// Gets a value indicating whether the chart is rendered horizontally.
    /// </summary>
    public bool IsHorizontal()
    {
        return GetOrientation() == ChartStyleMode.Horizontal;
    }

    #endregion
}

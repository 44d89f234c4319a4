/*
 * WPF control that draws a chart's series legend as rows of color boxes and names, and can draw
 * the same rows onto a PDF page through PdfSharp. BuildRows splits the series into rows by
 * measuring each name against the control's current width; it runs on every size change and on
 * Refresh. OnRender and DrawToPdf both read the rows it leaves in mRows, and DrawToPdf does not
 * rebuild them, so it draws what the last build produced. After a resize the height follows the
 * row count at 30 pixels a row.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Morph.CSContracts.Charting;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Mappers;
using Morph.Wpf.Common.Utils;

using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

internal sealed class ChartLegend : UserControl
{
    /// <summary>
    /// Layout in pixels: each row is 30 high, text starts 30 from the cell's left edge, and the
    /// color box is 16 square, inset 7 from the cell's top and left.
    /// </summary>
    private const double RowHeight = 30d;
    private const double TextOffset = 30d;
    private const double BoxSize = 16d;
    private const double BoxMargin = 7d;

    public ChartLegend()
    {
        // DrawToPdf does not read this setting; it builds its font from the same resource string
        // directly.
        SetFontFamily(ResourceStrings.ResolveString(548664302));
        FontSize = 11d;
        SizeChanged += OnSizeChanged;
    }

    public ChartCore GetChart() => mChart;

    public void SetChart(ChartCore value)
    {
        mChart = value;
    }

    public string GetFontFamily() => mFontFamily;

    public void SetFontFamily(string value)
    {
        mFontFamily = value;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        BuildRows();
        if (!CollectionUtil.IsListNullOrEmpty(mRows))
        {
            // With no rows the control still keeps one row of height.
            Height = mRows.Count * RowHeight;
        }
        else
        {
            Height = RowHeight;
        }
        InvalidateVisual();
    }

    public void Refresh()
    {
        BuildRows();
        InvalidateVisual();
    }

    private void BuildRows()
    {
        mRows.Clear();
        if (GetChart() == null)
        {
            return;
        }

        mRows = new List<LegendRow>();
        // Rows depend on the width from the last layout pass.
        double availableWidth = ActualWidth;
        double maxItemWidth = 0d;
        LegendRow row = new LegendRow();
        mRows.Add(row);

        foreach (Series series in GetChart().Series)
        {
            // Item width is the measured name plus the text offset and one pixel of spacing.
            double itemWidth = WpfUtil.FormatText(series.DisplayName, GetFontFamily(), FontSize, false, false, availableWidth - TextOffset, BoxSize, TextAlignment.Left, (Brush)FindResource(ResourceStrings.ResolveString(548664223)), true).Width + TextOffset + 1d;
            if (itemWidth > maxItemWidth)
            {
                maxItemWidth = itemWidth;
            }

            // Every item in a row is treated as being as wide as the widest so far. Example: width
            // 300 and widest item 110: two items fit (220), a third (330) starts a new row, whose
            // widest resets to that item.
            if ((row.GetSeries().Count + 1) * maxItemWidth > availableWidth)
            {
                row = new LegendRow();
                mRows.Add(row);
                maxItemWidth = itemWidth;
            }

            row.GetSeries().Add(series);
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (GetChart() == null)
        {
            return;
        }

        // The white background is painted before the row check, so a legend without rows still
        // shows a white area.
        drawingContext.DrawRectangle(Brushes.White, null, new Rect(0d, 0d, ActualWidth, ActualHeight));
        if (CollectionUtil.IsListNullOrEmpty(mRows))
        {
            return;
        }

        double top = 0d;
        for (int rowIndex = 0; rowIndex < mRows.Count; rowIndex++)
        {
            // Rows that would not fit fully in the current height are not drawn.
            if (top + RowHeight > ActualHeight)
            {
                break;
            }

            List<Series> rowSeries = mRows[rowIndex].GetSeries();
            double left = 0d;
            // Cells share the row width equally, not the measured widths used while building rows.
            double cellWidth = ActualWidth / rowSeries.Count;
            for (int seriesIndex = 0; seriesIndex < rowSeries.Count; seriesIndex++)
            {
                Series series = rowSeries[seriesIndex];
                Rect box = new Rect(left + BoxMargin, top + BoxMargin, BoxSize, BoxSize);
                drawingContext.DrawRectangle(new SolidColorBrush(WpfColorMapper.ToWindowsColor(series.Color)), null, box);

                FormattedText text = WpfUtil.FormatText(series.DisplayName, GetFontFamily(), FontSize, false, false, cellWidth - TextOffset, BoxSize, TextAlignment.Left, (Brush)FindResource(ResourceStrings.ResolveString(548664223)), true);
                double textTop = top + (RowHeight - text.Height) / 2d;
                double textWidth = cellWidth - TextOffset;
                // A name wider than its cell is not drawn at all.
                if (text.Width <= textWidth)
                {
                    drawingContext.DrawText(text, new Point(left + TextOffset, textTop));
                }

                left += cellWidth;
            }

            top += RowHeight;
        }

        base.OnRender(drawingContext);
    }

    public void DrawToPdf(XGraphics graphics, PageSetupBase pageSetup, double left, double top, double width, double height)
    {
        // Position and sizes are converted to page units through PageLayoutHelper and
        // FreeVersionNotice before any drawing.
        double pageLeft = PageLayoutHelper.GetHeightWithMargin(left, pageSetup);
        double pageTop = PageLayoutHelper.GetWidthWithMargin(top, pageSetup);
        double pageWidth = FreeVersionNotice.ScaleX(width);
        double pageHeight = FreeVersionNotice.ScaleY(height);
        double rowHeight = FreeVersionNotice.ScaleY(RowHeight);
        double boxSize = FreeVersionNotice.ScaleX(BoxSize);
        double textOffset = FreeVersionNotice.ScaleX(TextOffset);
        double rowTop = pageTop;

        graphics.DrawRectangle(XBrushes.White, new XRect(pageLeft, pageTop, pageWidth, pageHeight));

        double fontSize = PageLayoutHelper.ConvertPixelsToUnits(FontSize);
        XFont font = new XFont(ResourceStrings.ResolveString(548664302), fontSize, XFontStyleEx.Regular, FreeVersionNotice.FontOptions);

        for (int rowIndex = 0; rowIndex < mRows.Count; rowIndex++)
        {
            List<Series> rowSeries = mRows[rowIndex].GetSeries();
            double cellLeft = pageLeft;
            // Cells share the page width equally, as in OnRender.
            double cellWidth = pageWidth / rowSeries.Count;
            for (int seriesIndex = 0; seriesIndex < rowSeries.Count; seriesIndex++)
            {
                Series series = rowSeries[seriesIndex];
                XBrush brush = new XSolidBrush(XColor.FromArgb(series.Color.A, series.Color.R, series.Color.G, series.Color.B));
                graphics.DrawRectangle(brush, cellLeft + FreeVersionNotice.ScaleX(BoxMargin), rowTop + FreeVersionNotice.ScaleY(BoxMargin), boxSize, boxSize);

                XTextFormatter formatter = new XTextFormatter(graphics) { Alignment = XParagraphAlignment.Left };
                string text = series.DisplayName;
                XSize textSize = graphics.MeasureString(text, font);
                double textTop = rowTop + (rowHeight - textSize.Height) / 2d;
                double textWidth = cellWidth - textOffset;
                // Unlike OnRender, a too-wide name is first shortened with TruncateToWidth and is
                // left out only if it still does not fit when measured again.
                if (textSize.Width > textWidth)
                {
                    text = PageLayoutHelper.TruncateToWidth(text, textWidth, graphics, font);
                }

                textSize = graphics.MeasureString(text, font);
                if (textSize.Width <= textWidth)
                {
                    formatter.DrawString(text, font, XBrushes.Black, new XRect(cellLeft + textOffset, textTop, textWidth, rowHeight), XStringFormats.TopLeft);
                }

                cellLeft += cellWidth;
            }

            rowTop += rowHeight;
        }
    }

    private ChartCore mChart;
    private string mFontFamily;
    private List<LegendRow> mRows = new List<LegendRow>();

    private sealed class LegendRow
    {
        public LegendRow()
        {
            SetSeries(new List<Series>());
        }

        public List<Series> GetSeries() => mSeries;

        public void SetSeries(List<Series> value)
        {
            mSeries = value;
        }

        private List<Series> mSeries;
    }
}

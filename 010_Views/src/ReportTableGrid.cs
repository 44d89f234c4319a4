using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.FSContracts;
using PdfSharp.Drawing;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The grid element of a report table's views (ReportGridAdapter for the table view, CrossTableGrid for the
    /// cross table view): a header row of the dataset's field names over its rows, drawn on screen and into the
    /// PDF page. The view gives each cell's text, alignment and brushes (GetCellContent, first the column, then
    /// the row), which cells are highlighted, the column widths and the row count; a dragged column edge is
    /// reported as OnCellActivated(column, width), a click as OnCellEdited(column, row), and the view passes the
    /// column on as the selection (AddSelectionChanged) the report table forwards.
    /// </summary>
    internal abstract class ReportElement : ReportHostControl
    {
        private static readonly Brush DefaultBrush = CreateBrush(Color.FromRgb(0xF0, 0xF0, 0xF0));
        private static readonly Brush SharedBrush = CreateBrush(System.Windows.Media.Colors.Red);

        /// <summary>The cell grid the view shows (its columns, row count and error message).</summary>
        protected readonly CellGrid reportGrid;

        /// <summary>True while the cells are drawn into a PDF page.</summary>
        protected bool isRendering;

        private ObjectEventHandler<int> selectionChanged;

        protected ReportElement(ReportTablePresenter presenter, ReportViewBase view)
            : base(presenter, view)
        {
            reportGrid = new CellGrid(this);
            Content = reportGrid;
        }

        /// <summary>The background of cells without a value.</summary>
        public static Brush GetDefaultBrush() => DefaultBrush;

        /// <summary>The text brush of cells holding an error.</summary>
        public static Brush GetSharedBrush() => SharedBrush;

        private static Brush CreateBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        protected abstract Tuple<string, TextAlignment, Brush, Brush> GetCellContent(int columnIndex, int rowIndex);

        protected abstract bool IsHighlighted(int columnIndex, int rowIndex);

        /// <summary>The text shown while there is no dataset to show.</summary>
        protected abstract string GetEmptyMessage();

        protected abstract int GetColumnWidth(int columnIndex);

        /// <summary>A column edge was dragged to the given width.</summary>
        protected abstract void OnCellActivated(int columnIndex, int width);

        /// <summary>A cell was clicked (row -1: the header).</summary>
        protected abstract void OnCellEdited(int columnIndex, int rowIndex);

        protected virtual int GetRowCount(IDataset dataset) => dataset.Length;

        public void AddSelectionChanged(ObjectEventHandler<int> handler) => selectionChanged += handler;

        public void RemoveSelectionChanged(ObjectEventHandler<int> handler) => selectionChanged -= handler;

        protected void OnSelectionChanged(int columnIndex) => selectionChanged?.Invoke(this, new ObjectEventArgs<int>(columnIndex));

        /// <summary>
        /// Lays the grid out again from the view's dataset: one column per field at the view's width, the view's
        /// row count. A shown error stays until a calculated dataset replaces it.
        /// </summary>
        public virtual Task RefreshAsync()
        {
            reportGrid.Columns.Clear();
            reportGrid.SetRowCount(0);
            if (MetaDataset.IsCalculated(GetMetaDataset()))
            {
                IDataset dataset = GetMetaDataset().Dataset;
                for (int i = 0; i < dataset.Fields.Length; i++)
                    reportGrid.Columns.Add(new CellGridColumn(dataset.Fields[i].Name, GetColumnWidth(i)));
                reportGrid.SetRowCount(GetRowCount(dataset));
                reportGrid.ShowError(null);
            }
            reportGrid.SetEmptyMessage(GetEmptyMessage());
            reportGrid.RefreshLayout();
            UpdateMaxWidth();
            Content = CreateDefaultContent();
            return Task.CompletedTask;
        }

        public override Task LoadContentAsync() => RefreshAsync();

        public override bool IsReportAvailable() => MetaDataset.IsCalculated(GetMetaDataset());

        protected override FrameworkElement CreateDefaultContent() => reportGrid;

        /// <summary>
        /// Narrows the report table's content column to the width of the grid's columns and the 8 units of its
        /// frames; without columns the column is not limited.
        /// </summary>
        protected void UpdateMaxWidth()
        {
            double width = reportGrid.Columns.Sum(c => c.Width);
            GetReportSource().GetContentColumn().MaxWidth = width > 0 ? width + 8 : double.PositiveInfinity;
        }

        /// <summary>
        /// Draws the header and the rows that fit into the box, cell by cell, with the brushes the view gives
        /// for print (isRendering is set meanwhile).
        /// </summary>
        public override void DrawPdf(XGraphics graphics, PageSetupBase pageSetup, double left, double top, double width, double height)
        {
            isRendering = true;
            try
            {
                if (reportGrid.GetError() != null || reportGrid.Columns.Count == 0)
                {
                    string message = reportGrid.GetError() ?? GetEmptyMessage();
                    FreeVersionNotice.DrawText(graphics, message, CellGrid.TextSize, false, true, TextAlignment.Center, System.Windows.Media.Colors.Gray, pageSetup, left, top, width, height, true);
                    return;
                }
                double x = left;
                for (int column = 0; column < reportGrid.Columns.Count && x < left + width; column++)
                {
                    double cellWidth = Math.Min(reportGrid.Columns[column].Width, left + width - x);
                    double y = top;
                    DrawPdfCell(graphics, pageSetup, reportGrid.Columns[column].Name, TextAlignment.Left, CellGrid.HeaderBrush, null, true, x, y, cellWidth);
                    y += CellGrid.RowHeight;
                    for (int row = 0; row < reportGrid.ColumnDisplayCount() && y + CellGrid.RowHeight <= top + height; row++)
                    {
                        var cell = GetCellContent(column, row);
                        DrawPdfCell(graphics, pageSetup, cell.Item1, cell.Item2, cell.Item3, cell.Item4, IsHighlighted(column, row), x, y, cellWidth);
                        y += CellGrid.RowHeight;
                    }
                    x += cellWidth;
                }
            }
            finally
            {
                isRendering = false;
            }
        }

        private static void DrawPdfCell(XGraphics graphics, PageSetupBase pageSetup, string text, TextAlignment alignment, Brush background, Brush foreground, bool bold, double x, double y, double width)
        {
            var box = new XRect(PageLayoutHelper.GetHeightWithMargin(x, pageSetup), PageLayoutHelper.GetWidthWithMargin(y, pageSetup),
                FreeVersionNotice.GetPdfWidth(width), FreeVersionNotice.GetPdfHeight(CellGrid.RowHeight));
            if (background is SolidColorBrush back)
                graphics.DrawRectangle(new XSolidBrush(XColor.FromArgb(back.Color.A, back.Color.R, back.Color.G, back.Color.B)), box);
            graphics.DrawRectangle(new XPen(XColors.LightGray, 0.5), box);
            Color color = foreground is SolidColorBrush fore ? fore.Color : System.Windows.Media.Colors.Black;
            FreeVersionNotice.DrawText(graphics, text ?? string.Empty, CellGrid.TextSize, bold, false, alignment, color, pageSetup,
                x + CellGrid.Padding, y, Math.Max(0, width - 2 * CellGrid.Padding), CellGrid.RowHeight, true);
        }

        /// <summary>A column of the cell grid: the field it shows and its width.</summary>
        internal sealed class CellGridColumn
        {
            public CellGridColumn(string name, double width)
            {
                Name = name;
                Width = width;
            }

            public string Name { get; }

            public double Width { get; set; }
        }

        /// <summary>
        /// Draws the element's cells (or its error, or its empty message), lets a column edge in the header be
        /// dragged to a new width and reports clicks on cells.
        /// </summary>
        internal sealed class CellGrid : FrameworkElement
        {
            public const double RowHeight = 22;
            public const double TextSize = 12;
            public const double Padding = 4;
            public static readonly Brush HeaderBrush = CreateBrush(Color.FromRgb(0xE4, 0xE4, 0xE4));
            private static readonly Pen LinePen = CreatePen();

            private readonly ReportElement owner;
            private int rowCount;
            private string error;
            private string emptyMessage;
            private int resizedColumn = -1;

            public CellGrid(ReportElement owner)
            {
                this.owner = owner;
                ClipToBounds = true;
            }

            public List<CellGridColumn> Columns { get; } = new List<CellGridColumn>();

            /// <summary>The number of cells each column shows (its rows, the totals row included).</summary>
            public int ColumnDisplayCount() => rowCount;

            public void SetRowCount(int count) => rowCount = count;

            public string GetError() => error;

            public void ShowError(string message)
            {
                error = message;
                InvalidateVisual();
            }

            public void SetEmptyMessage(string message) => emptyMessage = message;

            public void RefreshLayout()
            {
                InvalidateMeasure();
                InvalidateVisual();
            }

            private static Pen CreatePen()
            {
                var pen = new Pen(Brushes.LightGray, 1);
                pen.Freeze();
                return pen;
            }

            protected override Size MeasureOverride(Size availableSize)
            {
                return new Size(Columns.Sum(c => c.Width), (rowCount + 1) * RowHeight);
            }

            protected override void OnRender(DrawingContext dc)
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
                if (error != null || Columns.Count == 0)
                {
                    DrawText(dc, error ?? emptyMessage, TextAlignment.Center, error != null ? SharedBrush : Brushes.Gray, false, new Rect(RenderSize));
                    return;
                }
                double x = 0;
                for (int column = 0; column < Columns.Count && x < RenderSize.Width; column++)
                {
                    double width = Columns[column].Width;
                    var header = new Rect(x, 0, width, RowHeight);
                    dc.DrawRectangle(HeaderBrush, LinePen, header);
                    DrawText(dc, Columns[column].Name, TextAlignment.Left, Brushes.Black, true, header);
                    for (int row = 0; row < rowCount && (row + 1) * RowHeight < RenderSize.Height; row++)
                    {
                        var box = new Rect(x, (row + 1) * RowHeight, width, RowHeight);
                        var cell = owner.GetCellContent(column, row);
                        dc.DrawRectangle(cell.Item3, LinePen, box);
                        DrawText(dc, cell.Item1, cell.Item2, cell.Item4 ?? Brushes.Black, owner.IsHighlighted(column, row), box);
                    }
                    x += width;
                }
            }

            private void DrawText(DrawingContext dc, string text, TextAlignment alignment, Brush brush, bool bold, Rect box)
            {
                if (string.IsNullOrEmpty(text) || box.Width <= 2 * Padding)
                    return;
                var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Verdana"), FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
                    TextSize, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
                {
                    MaxTextWidth = box.Width - 2 * Padding,
                    MaxLineCount = 1,
                    Trimming = TextTrimming.CharacterEllipsis,
                    TextAlignment = alignment
                };
                dc.DrawText(formatted, new Point(box.X + Padding, box.Y + (box.Height - formatted.Height) / 2));
            }

            /// <summary>The column whose right edge lies within 3 units of x in the header, or -1.</summary>
            private int GetColumnEdge(Point point)
            {
                if (point.Y > RowHeight)
                    return -1;
                double x = 0;
                for (int column = 0; column < Columns.Count; column++)
                {
                    x += Columns[column].Width;
                    if (Math.Abs(point.X - x) <= 3)
                        return column;
                }
                return -1;
            }

            private double GetColumnLeft(int column) => Columns.Take(column).Sum(c => c.Width);

            protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                base.OnMouseLeftButtonDown(e);
                Point point = e.GetPosition(this);
                resizedColumn = GetColumnEdge(point);
                if (resizedColumn >= 0)
                {
                    CaptureMouse();
                    e.Handled = true;
                    return;
                }
                double x = 0;
                for (int column = 0; column < Columns.Count; column++)
                {
                    if (point.X < x + Columns[column].Width)
                    {
                        int row = (int)(point.Y / RowHeight) - 1;
                        if (row < rowCount)
                            owner.OnCellEdited(column, row);
                        return;
                    }
                    x += Columns[column].Width;
                }
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                Point point = e.GetPosition(this);
                if (resizedColumn >= 0 && IsMouseCaptured)
                {
                    Columns[resizedColumn].Width = Math.Max(20, point.X - GetColumnLeft(resizedColumn));
                    RefreshLayout();
                }
                Cursor = resizedColumn >= 0 || GetColumnEdge(point) >= 0 ? Cursors.SizeWE : null;
            }

            protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                base.OnMouseLeftButtonUp(e);
                if (resizedColumn < 0)
                    return;
                int column = resizedColumn;
                resizedColumn = -1;
                ReleaseMouseCapture();
                owner.OnCellActivated(column, (int)Columns[column].Width);
            }
        }
    }
}

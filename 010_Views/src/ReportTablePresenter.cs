/*
 * WPF report item that shows a report table through one of three views (grid, chart, cross table),
 * all built once in the constructor and swapped in as the active view. RefreshAsync picks the
 * active view from the type of the report's View, updates the title and note, embeds the view in
 * the bordered host and loads its content. Draw paints the same layout to a PDF page and hands the
 * inner area to the active view. Every position derives from the report's bounds plus a 5-unit
 * margin, a 3-unit white border and a 1-unit inner border.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using PdfSharp.Drawing;

using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;

using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

internal sealed class ReportTablePresenter : ResizableReportItem
{
    private ReportTable reportObject;
    private MetaDataset data;
    private Border borderBorder;
    private Grid topLevelGrid;
    private TextBlock titleTextBlock;
    private TextBlock noteTextBlock;

    private ReportHostControl currentTableView;
    private ReportGridAdapter tableView;
    private ChartReportPage chartTableView;
    private CrossTableGrid crossTableView;

    private event ObjectEventHandler<int> ItemChanged;

    /// <summary>
    /// Order matters: InitializeInterface creates the border host that InitializeViewerUI fills,
    /// and both read the report stored first.
    /// </summary>
    public ReportTablePresenter(ReportTable reportTable)
        : base(reportTable)
    {
        SetReport(reportTable);

        InitializeInterface();

        InitializeViewerUI();
    }

    #region Accessors

    /// <summary>
    /// The report table described by this viewer.
    /// </summary>
    public ReportTable GetReport() => reportObject;

    private void SetReport(ReportTable value) => reportObject = value;

    /// <summary>
    /// The table associated with this report table.
    /// </summary>
    public Table Table
    {
        get => GetReport().Table;
    }

    /// <summary>
    /// The data associated with this table.
    /// </summary>
    public MetaDataset GetMetaDataset() => data;

    private void SetMetaDataset(MetaDataset value) => data = value;

    public Border GetBorderHost() => borderBorder;

    public void SetBorderHost(Border value) => borderBorder = value;

    #endregion

    #region Overriden Methods

    /// <summary>
    /// Builds one star column and three rows: title (auto), content (star) and note (auto).
    /// GetContentColumn and GetContentRow return that column and the middle row.
    /// </summary>
    private void InitializeInterface()
    {
        // Top level grid.
        topLevelGrid = new Grid();
        topLevelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        WpfUtil.AddGridRows(topLevelGrid, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto);

        // Border
        SetBorderHost(ControlFactory.CreateBorder(null, "#FF000000", "#FFF0F0F0", new System.Windows.Thickness(1), null, null, null));
        // The 1-unit border host is wrapped in a 3-unit white border in the middle row; together
        // they give the 4-unit inset used by the content getters.
        WpfUtil.AddToGrid(ControlFactory.CreateBorder(GetBorderHost(), "#FF000000", "#FFFFFFFF", new System.Windows.Thickness(3), null, null, null), topLevelGrid, 0, 1, 1, 1);

        // Title pannel
        titleTextBlock = new TextBlock() { FontFamily = new FontFamily("Verdana"), FontSize = 20, Margin = new System.Windows.Thickness(0, 5, 0, 5) };
        WpfUtil.AddToGrid(titleTextBlock, topLevelGrid, 0, 0, 1, 1);
        noteTextBlock = new TextBlock() { FontFamily = new FontFamily("Verdana"), FontStyle = System.Windows.FontStyles.Italic, FontSize = 14, Margin = new System.Windows.Thickness(0, 5, 0, 5), TextWrapping = System.Windows.TextWrapping.WrapWithOverflow, Foreground = (Brush)FindResource("CommentTextBrush") };
        // The note sits in the bottom row and wraps, so its measured height drives GetNoteHeight.
        WpfUtil.AddToGrid(noteTextBlock, topLevelGrid, 0, 2, 1, 1);

        // The whole grid becomes the child of the move area provided by the base class.
        GetMoveArea().Child = topLevelGrid;
    }

    /// <summary>
    /// A View of none of the three known types leaves the previously active view in place, which is
    /// the grid after construction. MetaDataset becomes null when the report has no table. The view
    /// is embedded in the host before its content is loaded.
    /// </summary>
    public override async Task RefreshAsync()
    {
        // Get MetaDataset.
        SetMetaDataset(Table?.Output);

        // Get TableView.
        if (GetReport().View is ReportTableView)
            SetActiveView(GetTableViewPresenter());
        else if (GetReport().View is ReportChartView)
            SetActiveView(GetChartViewPresenter());
        else if (GetReport().View is ReportCrossTableView)
            SetActiveView(GetCrossTableViewPresenter());

        // Update display.
        titleTextBlock.Text = GetReport().ShortDisplayName;
        WpfUtil.SetVisibility(GetReport().ShowTitle, titleTextBlock);
        noteTextBlock.Text = GetReport().DisplayNote;
        // The note shows only when annotations are on and the text is not blank, the same rule
        // GetNoteHeight and Draw apply.
        WpfUtil.SetVisibility(GetReport().ShowAnnotation && !string.IsNullOrWhiteSpace(noteTextBlock.Text), noteTextBlock);

        // Embed TableView.
        GetBorderHost().Child = GetActiveView();
        // Initialize TableView.
        await GetActiveView().LoadContentAsync();
    }

    /// <summary>
    /// Delegates entirely to whichever view is currently active.
    /// </summary>
    public override bool HasContent() => GetActiveView().IsReportAvailable();

    /// <summary>
    /// Paints back to front: title, a rectangle in TableBorderBrush, one inset by 3 in
    /// TableBorderBorderBrush, a white one inset by 4, then the note and the active view's content.
    /// Each rectangle covers the previous one's interior, leaving a 3-unit band and a 1-unit band.
    /// </summary>
    public override void Draw(XGraphics gfx)
    {
        // Render title if present.
        if (GetReport().ShowTitle && !string.IsNullOrEmpty(GetReport().ShortDisplayName))
        {
            FreeVersionNotice.DrawText(gfx, GetReport().ShortDisplayName, 20, false, false, System.Windows.TextAlignment.Left, Colors.Black, GetReport().PageSetup, GetInnerLeft2(), GetReport().Top + 5, GetPaintWidth(), GetTitleHeight(), true);
        }

        // Render outer border.
        XRect cornerRect = new XRect(PageLayoutHelper.GetHeightWithMargin(GetInnerLeft2(), GetReport().PageSetup), PageLayoutHelper.GetWidthWithMargin(GetInnerTop2(), GetReport().PageSetup),
            FreeVersionNotice.GetPdfWidth(GetPaintWidth()), FreeVersionNotice.GetPdfHeight(GetPaintHeight()));
        Color borderColor = (Color)FindResource("TableBorderBrush");
        // The WPF resource colour is copied channel by channel (A, R, G, B) into a PdfSharp brush.
        XBrush borderBrush = new XSolidBrush(XColor.FromArgb(borderColor.A, borderColor.R, borderColor.G, borderColor.B));
        gfx.DrawRectangle(borderBrush, cornerRect);

        // Render border..
        XRect borderRect = new XRect(PageLayoutHelper.GetHeightWithMargin(GetInnerLeft2() + 3, GetReport().PageSetup), PageLayoutHelper.GetWidthWithMargin(GetInnerTop2() + 3, GetReport().PageSetup),
            FreeVersionNotice.GetPdfWidth(GetPaintWidth() - 6), FreeVersionNotice.GetPdfHeight(GetPaintHeight() - 6));
        Color borderBorderColor = (Color)FindResource("TableBorderBorderBrush");
        XBrush borderBorderBrush = new XSolidBrush(XColor.FromArgb(borderBorderColor.A, borderBorderColor.R, borderBorderColor.G, borderBorderColor.B));
        gfx.DrawRectangle(borderBorderBrush, borderRect);
        // Render empty table box.
        XRect tableRect = new XRect(PageLayoutHelper.GetHeightWithMargin(GetInnerLeft2() + 4, GetReport().PageSetup), PageLayoutHelper.GetWidthWithMargin(GetInnerTop2() + 4, GetReport().PageSetup),
            FreeVersionNotice.GetPdfWidth(GetPaintWidth() - 8), FreeVersionNotice.GetPdfHeight(GetPaintHeight() - 8));
        gfx.DrawRectangle(XBrushes.White, tableRect);

        // Draw annotation.
        double annotationTop = GetInnerTop2() + GetPaintHeight() + 5;
        // The note starts 5 units below the painted frame, at InnerTop2 + PaintHeight + 5.
        if (GetReport().ShowAnnotation && !string.IsNullOrWhiteSpace(GetReport().DisplayNote))
        {
            FreeVersionNotice.DrawText(gfx, GetReport().DisplayNote, 14, false, true, System.Windows.TextAlignment.Left, (Color)FindResource("TableNoteTextBrush"), GetReport().PageSetup, GetInnerLeft2(), annotationTop, GetPaintWidth(), GetNoteHeight(), false);
        }

        // Render TableView.
        GetActiveView().DrawPdf(gfx, GetReport().PageSetup, GetContentLeft(), GetContentTop(), GetContentWidth(), GetContentHeight());
    }

    public override int GetObjectType() => 76;

    #endregion

    /// <summary>
    /// Reserves the title's measured height plus 10 for its 5-unit top and bottom margins, or 0
    /// when hidden. ActualHeight reflects WPF layout, so it is 0 before a layout pass.
    /// </summary>
    public double GetTitleHeight()
    {
        if (!GetReport().ShowTitle)
            return 0;
        return titleTextBlock.ActualHeight + 10;
    }

    /// <summary>
    /// Same rule as the title, except the note also counts as hidden when its text is blank.
    /// </summary>
    public double GetNoteHeight()
    {
        if (!GetReport().ShowAnnotation || string.IsNullOrWhiteSpace(GetReport().DisplayNote))
            return 0;
        return noteTextBlock.ActualHeight + 10;
    }

    public ReportHostControl GetActiveView() => currentTableView;

    private void SetActiveView(ReportHostControl value) => currentTableView = value;

    public ReportGridAdapter GetTableViewPresenter() => tableView;

    private void SetTableViewPresenter(ReportGridAdapter value) => tableView = value;

    public ChartReportPage GetChartViewPresenter() => chartTableView;

    private void SetChartViewPresenter(ChartReportPage value) => chartTableView = value;

    public CrossTableGrid GetCrossTableViewPresenter() => crossTableView;

    private void SetCrossTableViewPresenter(CrossTableGrid value) => crossTableView = value;

    /// <summary>
    /// All three views are built against the same report. The chart view gets no selection handler,
    /// so only the grid and cross-table views feed ItemChanged.
    /// </summary>
    private void InitializeViewerUI()
    {
        SetTableViewPresenter(new ReportGridAdapter(this, GetReport().TableView));
        GetTableViewPresenter().AddSelectionChanged(TableViewItemChanged);

        SetChartViewPresenter(new ChartReportPage(this, GetReport().ChartView));
        SetCrossTableViewPresenter(new CrossTableGrid(this, GetReport().CrossTableView));
        GetCrossTableViewPresenter().AddSelectionChanged((sender, e) => OnItemChanged(e.Object));

        // The grid stays the active view until RefreshAsync chooses one.
        SetActiveView(GetTableViewPresenter());

        GetBorderHost().Child = GetActiveView();
    }

    // All of these are relative to the report object (not the table view).
    public double GetContentLeft() => GetReport().Left + 4 + 5;

    /// <summary>
    /// While the content column's MaxWidth is infinite (the WPF default), width comes from the
    /// report: Width minus 8 for the borders and 10 for the margins, so 300 gives 282. Otherwise it
    /// is the laid-out column's ActualWidth minus 8.
    /// </summary>
    public double GetContentWidth() => GetContentColumn().MaxWidth != double.PositiveInfinity
        ? GetContentColumn().ActualWidth - 8 : GetReport().Width - 8 - 10;

    /// <summary>
    /// Top + title height + 5 margin + 4 border; for example, Top 50 with a 24-unit title block
    /// gives 50 + 34 + 9 = 93.
    /// </summary>
    public double GetContentTop() => GetReport().Top + GetTitleHeight() + 4 + 5;

    /// <summary>
    /// Works like the width, but the report-based fallback also subtracts title and note heights.
    /// For example, Height 200, title 34 and no note gives 200 - 34 - 18 = 148.
    /// </summary>
    public double GetContentHeight() => GetContentRow().MaxHeight != double.PositiveInfinity
        ? GetContentRow().ActualHeight - 8 : GetReport().Height - GetTitleHeight() - GetNoteHeight() - 8 - 10;

    /// <summary>
    /// Outer corner of the painted frame, 5 units inside the report; the content sits 4 units
    /// further in.
    /// </summary>
    public double GetInnerLeft2() => GetReport().Left + 5;

    public double GetInnerTop2() => GetReport().Top + GetTitleHeight() + 5;

    /// <summary>
    /// The frame is the content plus the 4-unit border on each side, so 282 becomes 290.
    /// </summary>
    public double GetPaintWidth() => GetContentWidth() + 8;

    public double GetPaintHeight() => GetContentHeight() + 8;

    public ColumnDefinition GetContentColumn() => topLevelGrid.ColumnDefinitions[0];
    public RowDefinition GetContentRow() => topLevelGrid.RowDefinitions[1];

    /// <summary>
    /// ItemChanged is private, so subscribers attach and detach only through these two methods.
    /// </summary>
    public void AddItemChanged(ObjectEventHandler<int> handler)
    {
        ItemChanged += handler;
    }

    public void RemoveItemChanged(ObjectEventHandler<int> handler)
    {
        ItemChanged -= handler;
    }

    /// <summary>
    /// Re-raises with this presenter as sender and passes the integer from the originating view
    /// through unchanged.
    /// </summary>
    private void OnItemChanged(int value)
    {
        ItemChanged?.Invoke(this, new ObjectEventArgs<int>(value));
    }

    private void TableViewItemChanged(object sender, ObjectEventArgs<int> e)
    {
        OnItemChanged(e.Object);
    }
}

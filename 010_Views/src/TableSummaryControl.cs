/*
 * Shows a popup that summarizes a table: its first action's image, its name and note, a skipped
 * notice, action and analysis counts, and the total elapsed time. The constructor builds the
 * layout once. SetTable, or the delayed SetTableDeferred, stores the table and fills the view
 * through UpdateView, which shows or hides each part from the table's current state. Errors while
 * filling the view go to the global exception handler instead of propagating.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Represents a popup that summarizes a Table
/// </summary>
internal sealed class TableSummaryControl : TooltipPopup
{
    private Table _table = null!;
    private readonly Image _actionImage;
    private readonly TextBlock _nameTextBlock;
    private readonly NoteLinkView _noteView;
    private readonly TextBlock _skippedTextBlock;
    private readonly DockPanel _countsPanel;
    private readonly StackPanel _actionCountPanel;
    private readonly StackPanel _analysisCountPanel;
    private readonly TextBlock _elapsedTextBlock;

    public TableSummaryControl()
    {
        var panelBackground = (Brush)FindResource(ResourceStrings.ResolveString(548603395));
        var mainPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, panelBackground,
            HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        var border = ControlFactory.CreateBorder(mainPanel, ResourceStrings.ResolveString(548603395),
            ResourceStrings.ResolveString(548411319), null, null, null, null);
        Child = border;

        var headerGrid = new Grid();
        // The header has an auto-width column for the action image and a star column that gives
        // the name the remaining width.
        WpfUtil.AddGridColumns(headerGrid, GridLength.Auto, new GridLength(1d, GridUnitType.Star));
        mainPanel.Children.Add(headerGrid);

        _actionImage = ControlFactory.CreateImage(null, 24d, 24d, new Thickness(10d),
            HorizontalAlignment.Left, VerticalAlignment.Center, null);
        WpfUtil.AddToGrid(_actionImage, headerGrid, 0, 0, 1, 1);

        _nameTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(0d, 10d, 10d, 10d),
            HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
        WpfUtil.AddToGrid(_nameTextBlock, headerGrid, 1, 0, 1, 1);

        _noteView = new NoteLinkView { Margin = new Thickness(10d, 0d, 10d, 10d) };
        mainPanel.Children.Add(_noteView);

        _skippedTextBlock = ControlFactory.CreateTextBlock(
            Localizer.Localize(ResourceStrings.ResolveString(548436386)), new Thickness(10d, 0d, 10d, 10d),
            HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
        mainPanel.Children.Add(_skippedTextBlock);

        var countsBackground = (Brush)FindResource(ResourceStrings.ResolveString(548498345));
        _countsPanel = ControlFactory.CreateDockPanel(false, null, countsBackground);
        mainPanel.Children.Add(_countsPanel);

        _actionCountPanel = GroupSummaryPanel.CreateCountPanel(ResourceStrings.ResolveString(548436363));
        _countsPanel.Children.Add(_actionCountPanel);

        _analysisCountPanel = GroupSummaryPanel.CreateCountPanel(ResourceStrings.ResolveString(548436341));
        _countsPanel.Children.Add(_analysisCountPanel);

        _elapsedTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(20d, 0d, 5d, 0d),
            HorizontalAlignment.Right, VerticalAlignment.Center, false, false, false, null, null);
        _countsPanel.Children.Add(_elapsedTextBlock);
        // Only the elapsed time block gets an explicit dock side, on the right of the counts
        // panel.
        DockPanel.SetDock(_elapsedTextBlock, Dock.Right);
    }

    public Table Table
    {
        get => _table;
        private set => _table = value;
    }

    public void SetTable(Table table)
    {
        Table = table;
        UpdateView();
    }

    public void SetTableDeferred(Table table)
    {
        // A null table is ignored, so no delayed opening is scheduled for it.
        if (table != null)
        {
            ShowAfterDelay(() => SetTable(table));
        }
    }

    /// <summary>
    /// Closes the table tooltip, or cancels its delayed opening (the work area does so when the table's last action
    /// changes).
    /// </summary>
    public void HideTableToolTip() => Hide();

    public void UpdateView()
    {
        // Nothing is updated until a table has been set.
        if (Table == null)
            return;

        try
        {
            _nameTextBlock.Text = Table.Name;
            _noteView.Note = Table.Note;
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(Table.Note), _noteView);

            var hasActions = Table.Actions.Count > 0;
            // The image comes from the first action only. With no actions, the image and count are
            // not reassigned, and the whole counts panel is hidden further down.
            if (hasActions)
            {
                _actionImage.Source = ActionRegistry.GetActionImage(Table.Actions[0]);
                GroupSummaryPanel.SetCount(_actionCountPanel, Table.Actions.Count);
            }

            WpfUtil.SetVisibility(Table.IsSkipped, _skippedTextBlock);

            // Elapsed time is shown only for a table that is not skipped and has valid output, and
            // it sums only actions that are themselves not skipped and valid. Actions taking 1.5
            // and 2.0 seconds plus a skipped one give 3.5 seconds.
            var showElapsed = !Table.IsSkipped && Table.IsOutputValid;
            WpfUtil.SetVisibility(showElapsed, _elapsedTextBlock);
            if (showElapsed)
            {
                var seconds = Table.Actions
                    .Where(a => !a.IsSkipped && a.IsOutputValid)
                    .Sum(a => a.Stopwatch.Elapsed.TotalSeconds);
                _elapsedTextBlock.Text = ActionDetailsView.FormatElapsed(seconds);
            }

            // Hiding the counts panel when there are no actions also hides the analysis count and
            // elapsed time inside it, whatever their own visibility.
            WpfUtil.SetVisibility(hasActions, _actionCountPanel, _countsPanel);

            var analysisCount = Table.AnalysisView.AnalysisObjects.Count;
            // The analysis count is written only when it is positive, and its panel is hidden at
            // zero.
            if (analysisCount > 0)
                GroupSummaryPanel.SetCount(_analysisCountPanel, analysisCount);
            WpfUtil.SetVisibility(analysisCount > 0, _analysisCountPanel);
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, null, null);
        }
    }
}

/*
 * Shows one suggestion for a column as a bordered card. The card holds the message, a description
 * that can be expanded and collapsed, optional filter and fix buttons, and two copy buttons. The
 * constructor builds the whole layout. Each button carries its payload in the Tag it is created
 * with, and the click handlers read it back. Running an action raises ActionInvoked afterwards.
 * The copy-as-code button copies nothing itself and only raises SuggestionSelected; subscribers
 * get the row as sender and can call GetSuggestion.
 */
using Morph;
using Morph.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Suggestions;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

internal sealed class SuggestionRow : UserControl
{
    private Suggestion _lastChosenSuggestion = null!;

    private EventHandler? _actionInvoked;
    private EventHandler? _suggestionSelected;

    private readonly TextBlock _descriptionTextBlock;
    private readonly LinkTextBlock _showDescriptionButton;
    private readonly LinkTextBlock _hideDescriptionButton;
    /// <summary>
    /// Used both to ask the suggestion for its column-specific actions and as the first field of
    /// the plain-text copy.
    /// </summary>
    private string _columnName = String.Empty;

    public SuggestionRow(Suggestion suggestion, string columnName)
    {
        SetSuggestion(suggestion);
        _columnName = columnName;

        // The outer grid has a star column for the text content and an auto column for the copy
        // buttons, and it sits inside the bordered Content.
        var grid = new Grid { Margin = new Thickness(5) };
        WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
        Content = ControlFactory.CreateBorder
        (
            grid,
            ResourceStrings.GetString(548576999),
            ResourceStrings.GetString(548576909),
            null,
            null,
            null,
            null
        );

        var mainGrid = new Grid();
        // The WpfUtil grid helpers take the child first, then the parent grid, then column and
        // row. This call therefore places mainGrid in the outer grid's first column.
        WpfUtil.AddToGrid(mainGrid, grid, 0, 0);

        // Five auto rows: one each for the message, the show link, the description, the hide link
        // and the action buttons.
        for (int i = 1; i <= 5; i++)
        {
            WpfUtil.AddGridRow(mainGrid, GridLength.Auto);
        }

        WpfUtil.AddToGrid
        (
            ControlFactory.CreateTextBlock
                (
                    suggestion.Message,
                    new Thickness(5, 7, 5, 5),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    true,
                    true,
                    false,
                    null,
                    null
                ),
            mainGrid, 0, 0
        );

        _showDescriptionButton = ControlFactory.CreateLinkTextBlock
        (
            ResourceStrings.GetString(548452737),
            new Thickness(5, 0, 5, 5),
            OnShowDescription,
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            null,
            null,
            false,
            false,
            null
        );
        WpfUtil.AddToGrid(_showDescriptionButton, mainGrid, 0, 1);

        _descriptionTextBlock = ControlFactory.CreateTextBlock
        (
            suggestion.Description,
            new Thickness(5, 0, 5, 5),
            HorizontalAlignment.Stretch,
            VerticalAlignment.Center,
            true,
            true,
            false,
            null,
            null
        );
        // The description and the hide link start collapsed. The two handlers below swap which of
        // the show and hide links is visible, so exactly one link is shown at a time.
        _descriptionTextBlock.Visibility = Visibility.Collapsed;
        WpfUtil.AddToGrid(_descriptionTextBlock, mainGrid, 0, 2);

        _hideDescriptionButton = ControlFactory.CreateLinkTextBlock
        (
            ResourceStrings.GetString(548474722),
            new Thickness(5, 0, 5, 5),
            OnHideDescription,
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            null,
            null,
            false,
            false,
            null
        );
        _hideDescriptionButton.Visibility = Visibility.Collapsed;
        WpfUtil.AddToGrid(_hideDescriptionButton, mainGrid, 0, 3);

        var actionsPanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        WpfUtil.AddToGrid(actionsPanel, mainGrid, 0, 4);
        // A button is added only when the suggestion provides that action for this column. If
        // neither action exists, the actions row stays empty.
        var filterAction = suggestion.GetFilterAction(_columnName);
        if (filterAction is not null)
        {
            var filterButton = ControlFactory.CreateImageTextButton
            (
                "Filter column",
                Global.GetImageSource("brickEmpty"),
                null,
                24,
                16,
                16,
                new Thickness(5),
                null,
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                "WhiteImageButton",
                Orientation.Horizontal,
                filterAction,
                OnActionButtonClicked
            );
            actionsPanel.Children.Add(filterButton);
        }

        var fixAction = suggestion.GetFixAction(_columnName);
        if (fixAction is not null)
        {
            var fixButton = ControlFactory.CreateImageTextButton
            (
                ResourceStrings.GetString(548452770),
                Global.GetImageSource(ResourceStrings.GetString(548452770)),
                null,
                24,
                16,
                16,
                new Thickness(5),
                null,
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                "WhiteImageButton",
                Orientation.Horizontal,
                fixAction,
                OnActionButtonClicked
            );
            actionsPanel.Children.Add(fixButton);
        }

        var quickActionsPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        WpfUtil.AddToGrid(quickActionsPanel, grid, 1, 0);

        // Both copy buttons carry the suggestion itself as their payload rather than an action.
        var copyCodeButton = ControlFactory.CreateImageButton
        (
             Global.GetImageSource("clipboardSql"),
             "Copy to clipboard as code",
             24,
             24,
             16,
             16,
             new Thickness(0, 3, 0, 0),
             new Thickness(0),
             null,
             true,
             HorizontalAlignment.Left,
             VerticalAlignment.Center,
             null,
             suggestion,
             OnCopyCodeButtonClicked
        );
        quickActionsPanel.Children.Add(copyCodeButton);

        var copyTextButton = ControlFactory.CreateImageButton
        (
             Global.GetImageSource("copyPlainText"),
             "Copy to clipboard as plain text",
             24,
             24,
             16,
             16,
             new Thickness(0, 3, 0, 0),
             new Thickness(0),
             null,
             true,
             HorizontalAlignment.Left,
             VerticalAlignment.Center,
             null,
             suggestion,
             OnCopyTextButtonClicked
        );
        quickActionsPanel.Children.Add(copyTextButton);
    }

    public Suggestion GetSuggestion()
    {
        return _lastChosenSuggestion;
    }

    private void SetSuggestion(Suggestion suggestion)
    {
        _lastChosenSuggestion = suggestion;
    }

    private void OnShowDescription(object? sender, RoutedEventArgs e)
    {
        WpfUtil.SetVisibility(true, _descriptionTextBlock, _hideDescriptionButton);
        WpfUtil.SetVisibility(false, _showDescriptionButton);
    }

    private void OnHideDescription(object? sender, RoutedEventArgs e)
    {
        WpfUtil.SetVisibility(true, _showDescriptionButton);
        WpfUtil.SetVisibility(false, _descriptionTextBlock, _hideDescriptionButton);
    }

    /// <summary>
    /// Nothing is copied here; this handler only raises SuggestionSelected with empty arguments.
    /// </summary>
    private void OnCopyCodeButtonClicked(object? sender, RoutedEventArgs e)
    {
        OnSuggestionSelected(EventArgs.Empty);
    }

    private void OnActionButtonClicked(object? sender, RoutedEventArgs e)
    {
        RunAction(sender);
    }

    /// <summary>
    /// The copied line is tab-separated: a prefix joined to the column name, then the message, then
    /// the description. For a column named Price that is prefix + "Price", tab, message, tab,
    /// description.
    /// </summary>
    private void OnCopyTextButtonClicked(object? sender, RoutedEventArgs e)
    {
        var suggestion = (Suggestion)((ImageButton)sender!).Tag;
        var text = $"{ResourceStrings.GetString(548507027)}{_columnName}\t{suggestion.Message}\t{suggestion.Description}";
        ClipboardHelper.Copy(text, this);
    }

    private void RunAction(object? sender)
    {
        // With no table selected in the work area, the click does nothing and ActionInvoked is not
        // raised.
        if (Global.WorkArea.SelectedTable == null)
        {
            return;
        }

        // The action comes from the clicked control's Tag. It is added and run first, and only
        // then is ActionInvoked raised.
        var action = (ActionBase)((IconLabel)sender!).Tag;
        ActionAccelerator.AddAndRun(action);
        OnActionInvoked(EventArgs.Empty);
    }

    /// <summary>
    /// These add and remove methods stand in for event accessors, and each handler is called with
    /// this row as the sender.
    /// </summary>
    public void AddActionInvoked(EventHandler handler)
    {
        _actionInvoked += handler;
    }

    public void RemoveActionInvoked(EventHandler handler)
    {
        _actionInvoked -= handler;
    }

    public void AddSuggestionSelected(EventHandler handler)
    {
        _suggestionSelected += handler;
    }

    public void RemoveSuggestionSelected(EventHandler handler)
    {
        _suggestionSelected -= handler;
    }

    protected void OnActionInvoked(EventArgs e)
    {
        _actionInvoked?.Invoke(this, e);
    }

    protected void OnSuggestionSelected(EventArgs e)
    {
        _suggestionSelected?.Invoke(this, e);
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

/// <summary>
/// A virtualized selector for replace mode that displays text lines with editable replacement values.
/// </summary>
internal class ReplaceSetVirtualSelector : UserControl
{
    /// <summary>
    /// The control only adapts to VirtualRowGrid. It holds no row data and no callbacks of its own,
    /// so every property below reads and writes straight through to the grid.
    /// </summary>
    private readonly VirtualRowGrid _virtualArea;
    private readonly ScrollHost _scrollViewer;

    /// <summary>
    /// Initializes a new instance of the ReplaceSetVirtualSelector class.
    /// </summary>
    public ReplaceSetVirtualSelector()
    {
        // The UserControl is skipped in tab order, so keyboard focus goes straight to the rows
        // inside the scroller.
        IsTabStop = false;

        var grid = new Grid();
        // The two equal star widths give each header half the width, whatever the panel's size.
        grid.AddGridColumns(new GridLength(0.5, GridUnitType.Star), new GridLength(0.5, GridUnitType.Star));
        grid.AddGridRows(GridLength.Auto, new GridLength(1, GridUnitType.Star));

        // Add text column header (spans first column only)
        WpfUtil.AddToGrid(CreateHeader(Localizer.Localize("Text to Replace")), grid, 0, 0, 1, 1);
        // Add replacement column header (starts at column 1)
        WpfUtil.AddToGrid(CreateHeader(Localizer.Localize("Replacement  Value")), grid, 1, 0, 1, 1);
        // Add the virtual list control with scrolling,
        // which spans both columns in the second row.
        _virtualArea = new VirtualRowGrid
        {
            Margin = new Thickness(0, 2, 0, 0)
        };
        _scrollViewer = ControlFactory.CreateContentScroller(_virtualArea, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
        // The grid has to know its ScrollHost so it can manage scrolling itself. Without this link
        // it could not reset or move the scroll position.
        _virtualArea.ScrollOwner = _scrollViewer;
        // The scroller sits in row 1 and spans both star columns. The rows therefore line up under
        // the two headers, which split the width evenly.
        WpfUtil.AddToGrid(_scrollViewer, grid, 0, 1, 2, 1);

        Content = grid;

        // Every resize reflows the rows without resetting the scroll, so the user keeps their
        // place while the panel is resized.
        SizeChanged += (_, _) => _virtualArea.RebuildLayout(false);
        Background = (System.Windows.Media.Brush)FindResource(ResourceStrings.ResolveString(548603395));
    }

    /// <summary>
    /// Refreshes the virtual list area.
    /// </summary>
    /// <param name="resetScroll">Whether to reset scroll to top.</param>
    public void Refresh(bool resetScroll = false)
    {
        // Passing false keeps the current offset. Passing true also moves the view back to the
        // top.
        _virtualArea.RebuildLayout(resetScroll);
    }

    /// <summary>
    /// Refreshes the visible rows.
    /// </summary>
    public void UpdateView()
    {
        _virtualArea.RefreshRows();
    }

    /// <summary>
    /// Resets scroll position to top.
    /// </summary>
    public void ResetScroll()
    {
        _virtualArea.SetVerticalOffset(0);
    }

    /// <summary>
    /// Gets or sets the number of items in the list.
    /// </summary>
    public int ItemCount
    {
        get => _virtualArea.GetRowCount();
        // The grid takes this count as the number of rows it asks the data callbacks for. The
        // host's callbacks must answer for every index in that range.
        set => _virtualArea.SetRowCount(value);
    }

    /// <summary>
    /// Gets or sets whether limited mode is enabled.
    /// </summary>
    public bool IsLimitedMode
    {
        get => _virtualArea.GetIsReadOnly();
        // The getter and setter pass through to the grid's read-only flag.
        set => _virtualArea.SetIsReadOnly(value);
    }

    /// <summary>
    /// Gets or sets the callback to retrieve text for an item at a specific index.
    /// </summary>
    public Func<int, string>? GetItemTextCallback
    {
        get => _virtualArea.GetTextSource();
        set => _virtualArea.SetTextSource(value);
    }

    /// <summary>
    /// Gets or sets the callback to retrieve replacement value for an item at a specific index.
    /// </summary>
    public Func<int, string>? GetReplacementValueCallback
    {
        get => _virtualArea.GetValueSource();
        set => _virtualArea.SetValueSource(value);
    }

    /// <summary>
    /// Gets or sets the callback to retrieve tooltip for an item at a specific index.
    /// </summary>
    public Func<int, string>? GetItemToolTipCallback
    {
        get => _virtualArea.GetTooltipSource();
        set => _virtualArea.SetTooltipSource(value);
    }

    /// <summary>
    /// Gets or sets the callback to determine if an item is checked.
    /// </summary>
    public Func<int, bool>? GetItemCheckedCallback
    {
        get => _virtualArea.GetIsCheckedSource();
        set => _virtualArea.SetIsCheckedSource(value);
    }

    /// <summary>
    /// Gets or sets the callback invoked when an item's checked state changes.
    /// </summary>
    public Action<int, bool>? CheckedChangedCallback
    {
        get => _virtualArea.GetCheckedChanged();
        set => _virtualArea.SetCheckedChanged(value);
    }

    /// <summary>
    /// Gets or sets the callback invoked when a replacement value changes.
    /// </summary>
    public Action<int, string>? ReplacementValueChangedCallback
    {
        get => _virtualArea.GetTextChanged();
        set => _virtualArea.SetTextChanged(value);
    }

    /// <summary>
    /// Gets or sets the callback invoked when an item is removed.
    /// </summary>
    public Action<int>? ItemRemovedCallback
    {
        get => _virtualArea.GetActionClicked();
        // The remove callback is wired to the grid's action-click handler and receives the index
        // of the clicked row.
        set => _virtualArea.SetActionClicked(value);
    }

    /// <summary>
    /// Creates a styled header border with the specified text.
    /// </summary>
    private Border CreateHeader(string text)
    {
        var textBlock = ControlFactory.CreateTextBlock(text, new Thickness(5), HorizontalAlignment.Left, VerticalAlignment.Center, false, false, false, null, null);
        textBlock.FontWeight = FontWeights.Bold;
        return ControlFactory.CreateBorder(textBlock, "HeaderBackground", "GridLineColor", new Thickness(0, 0, 0, 1), null, null, null);
    }
}

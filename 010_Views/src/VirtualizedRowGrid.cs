/*
 * A grid that scrolls a long list of rows while creating controls only for the rows that fit. Each
 * row is 20 pixels high and holds an optional image, a check box or radio button, and a label. All
 * row content comes from delegates keyed by the data row index. Scrolling is measured in rows: the
 * extent height is the row count, the viewport height is the number of visible rows, and the
 * vertical offset is the first visible data row. RebuildRows creates the controls, RefreshRows
 * binds them to data rows startIndex + i, and every scroll change from the owner triggers a
 * refresh.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
using Views;

internal sealed class VirtualizedRowGrid : Grid, IScrollInfo
{
    private int _totalCount;
    private int _startIndex;
    private int _numberOfVisibleElements;
    private ContextMenu? _contextMenu;
    private Func<int, bool>? _rowCheckedProvider;
    private Func<int, string>? _rowTextProvider;
    private Func<int, string>? _rowLabelProvider;
    private Func<int, string?>? _rowTooltipProvider;
    private Action<int, bool>? _rowCheckedHandler;
    private Func<int, System.Windows.Media.ImageSource>? _rowImageProvider;
    private Func<int, string>? _rowImageTooltipProvider;
    private Action<int, bool>? _rowClickHandler;
    private bool _showImages;
    private double _imageWidth;
    private double _imageHeight;
    private bool _useRadioButtons;
    private bool _canVerticallyScroll;
    private bool _canHorizontallyScroll;
    private ScrollViewer _scrollOwner = null!;
    private Point _offset = new Point(0, 0);
    private Size _extent = new Size(0, 0);
    private Size _viewport = new Size(0, 0);

    public VirtualizedRowGrid()
    {
        // With Once, Tab enters the grid as a single stop instead of stepping through each row's
        // control.
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Once);
        InitContextMenu();
    }
    public Func<int, bool>? GetRowCheckedProvider() => this._rowCheckedProvider;
    public void SetRowCheckedProvider(Func<int, bool>? value) => this._rowCheckedProvider = value;
    public Func<int, string>? GetRowTextProvider() => this._rowTextProvider;
    public void SetRowTextProvider(Func<int, string>? value) => this._rowTextProvider = value;
    public Func<int, string>? GetRowLabelProvider() => this._rowLabelProvider;
    public void SetRowLabelProvider(Func<int, string>? value) => this._rowLabelProvider = value;
    public Func<int, string?>? GetRowTooltipProvider() => this._rowTooltipProvider;
    public void SetRowTooltipProvider(Func<int, string?>? value) => this._rowTooltipProvider = value;
    public Action<int, bool>? GetRowCheckedHandler() => this._rowCheckedHandler;
    public void SetRowCheckedHandler(Action<int, bool>? value) => this._rowCheckedHandler = value;
    public Func<int, System.Windows.Media.ImageSource>? GetRowImageProvider() => this._rowImageProvider;
    public void SetRowImageProvider(Func<int, System.Windows.Media.ImageSource>? value) => this._rowImageProvider = value;
    public Func<int, string>? GetRowImageTooltipProvider() => this._rowImageTooltipProvider;
    public void SetRowImageTooltipProvider(Func<int, string>? value) => this._rowImageTooltipProvider = value;
    public Action<int, bool>? GetRowClickHandler() => this._rowClickHandler;
    public void SetRowClickHandler(Action<int, bool>? value) => this._rowClickHandler = value;
    public bool GetShowImages() => this._showImages;
    public void SetShowImages(bool value) => this._showImages = value;
    public double GetImageWidth() => this._imageWidth;
    public void SetImageWidth(double value) => this._imageWidth = value;
    public double GetImageHeight() => this._imageHeight;
    public void SetImageHeight(double value) => this._imageHeight = value;
    public bool GetUseRadioButtons() => this._useRadioButtons;
    public void SetUseRadioButtons(bool value) => this._useRadioButtons = value;

    /// <summary>
    /// Call this after layout and after ScrollOwner is set, because both ScrollOwner and its height
    /// are read here. Call it again whenever ShowImages, UseRadioButtons or the available height
    /// changes.
    /// </summary>
    public void RebuildRows(bool resetOffset)
    {
        // Before layout there is no size to compute a row count from, so nothing is built.
        if (this.ActualWidth == 0 || this.ActualHeight == 0) return;
        // Column 0 holds the image, column 1 the toggle and column 2 the label, which takes the
        // remaining width.
        WpfUtil.AddGridColumns(this, [GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star)]);
        Children.Clear();
        RowDefinitions.Clear();

        if (resetOffset)
        {
            this._offset.Y = 0;
        }
        ScrollOwner.InvalidateScrollInfo();
        // Computes _numberOfVisibleElements, which sets how many rows the loop below creates.
        UpdateSizes();

        for (var i = 0; i <= this._numberOfVisibleElements - 1; i++)
        {
            // The fixed 20-pixel height must match the divisor in UpdateViewPort, or the row count
            // will not fit the viewport.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(20), MaxHeight = 20, MinHeight = 20 });
            
            // Image
            if (GetShowImages())
            {
                WpfUtil.AddToGrid(ControlFactory.CreateImage(null, GetImageWidth(), GetImageHeight(), new Thickness(1), HorizontalAlignment.Left, VerticalAlignment.Center, null), this, 0, RowDefinitions.Count - 1);
            }

            // Check boxes or radio buttons
            if (!GetUseRadioButtons())
            {
                // RefreshRows finds row controls by their grid row using Single, so each row must
                // contain exactly one toggle and one label.
                var cb = ControlFactory.CreateCheckBox(null, null, new Thickness(3, 0, 0, 0), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null);
                cb.ContextMenu = this._contextMenu;
                cb.MouseDoubleClick += OnMouseDoubleClick;
                WpfUtil.AddToGrid(cb, this, 1, RowDefinitions.Count - 1);
            }
            else
            {
                var rb = ControlFactory.CreateRadioButton(null, new Thickness(3, 0, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Center, null);
                rb.ContextMenu = this._contextMenu;
                rb.MouseDoubleClick += OnMouseDoubleClick;
                WpfUtil.AddToGrid(rb, this, 1, RowDefinitions.Count - 1);
            }
            // Content
            _ = WpfUtil.AddToGrid(new Label
            {
                Height = 20,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0),
                Margin = new System.Windows.Thickness(20, 0, 0, 0)
            }, this, 2, RowDefinitions.Count - 1)!;
        }

        RefreshRows();
    }

    public void RefreshRows()
    {
        for (var i = 0; i <= this._numberOfVisibleElements - 1; i++)
        {
            // Content
            ToggleButton tb = !GetUseRadioButtons() ? 
                this.Children.OfType<ToggleCheckBox>().Single(g => Grid.GetRow(g) == i) : 
                this.Children.OfType<RadioButton>().Single(g => Grid.GetRow(g) == i);
            // Maps a screen row to a data row; for example, startIndex 40 and i 3 show data row
            // 43.
            var j = i + this._startIndex;
            // Clears the content, tag and tooltip first, so nothing from the previously shown data
            // row remains if a provider is missing.
            tb.Content = string.Empty;
            tb.Tag = null;
            tb.ToolTip = null;
            var fullText = string.Empty;
            if (GetRowTextProvider() is not null)
            {
                fullText = GetRowTextProvider()!.Invoke(j);
                var displayText = StringUtil.AbbreviateMultilineTextWithEllipsis(fullText);
                tb.Content = displayText;
            }
            if (GetRowTooltipProvider() is not null)
            {
                var toolTip = GetRowTooltipProvider()!.Invoke(j);
                // Only a null tooltip falls back to the truncated full text. An empty string from
                // the provider means no tooltip at all.
                if (toolTip is null && !string.IsNullOrEmpty(fullText))
                {
                    toolTip = WpfHelpers.TruncateLines(fullText, 3, 150);
                }
                if (!string.IsNullOrEmpty(toolTip))
                {
                    tb.ToolTip = toolTip;
                }
            }

            if (GetRowCheckedProvider() is not null)
            {
                // Handlers are removed while IsChecked is set from data, so this refresh does not
                // report a change back through the checked handler. Radio buttons only listen for
                // Checked.
                tb.Checked -= OnCheckChanged;
                if (tb is ToggleCheckBox)
                {
                    tb.Unchecked -= OnCheckChanged;
                }

                tb.IsChecked = GetRowCheckedProvider()!.Invoke(j);
                tb.Checked += OnCheckChanged;
                if (tb is ToggleCheckBox)
                {
                    tb.Unchecked += OnCheckChanged;
                }
            }

            var label = this.Children.OfType<Label>().Single(g => Grid.GetRow(g) == i);
            if (GetRowLabelProvider() is not null)
            {
                label.Content = GetRowLabelProvider()!.Invoke(j);
            }
            if (this.GetShowImages() && GetRowImageProvider() is not null)
            {
                var image = this.Children.OfType<Image>().Single(g => Grid.GetRow(g) == i);
                var imageSource = GetRowImageProvider()!.Invoke(j);
                image.Source = imageSource;
                if (GetRowImageTooltipProvider() is not null) image.ToolTip = GetRowImageTooltipProvider()!.Invoke(j);
            }
            // The tag is set last and was cleared above, so events raised during the refresh are
            // ignored by OnCheckChanged.
            tb.Tag = j;
        }
    }

    private void OnCheckChanged(object sender, RoutedEventArgs e)
    {
        var toggleButton = (ToggleButton)sender;
        // Tag holds the data row index. A null tag means the row is not bound yet.
        if (toggleButton.Tag is null) return;
        var index = (int)toggleButton.Tag;
        GetRowCheckedHandler()?.Invoke(index, toggleButton.IsChecked!.Value);
    }

    private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        var toggleButton = (ToggleButton)sender;
        if (toggleButton.Tag is null) return;
        var index = (int)toggleButton.Tag;
        GetRowClickHandler()?.Invoke(index, toggleButton.IsChecked!.Value);
    }
   
    public void FocusFirstRow()
    {
        UIElement? elem;
        if (!GetUseRadioButtons())
        {
            elem = this.Children.OfType<ToggleCheckBox>().FirstOrDefault();
        }
        else
        {
            elem = this.Children.OfType<RadioButton>().FirstOrDefault();
        }
        // Before RebuildRows there are no row controls, so there is nothing to focus.
        if (elem is null) return;
        elem.Focus();
    }

    public int GetRowCount() => this._totalCount;
    /// <summary>
    /// Updates the scroll extent and viewport but does not rebuild or refresh the row controls.
    /// </summary>
    public void SetRowCount(int value)
    {
        this._totalCount = value;
        UpdateSizes();
    }

    private void InitContextMenu()
    {
        // One context menu is shared by every row toggle.
        this._contextMenu = new ContextMenu();
        var menuItemCopyNameToClipboard = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548664008), CopyTextToClipboard, null, null, null);
        this._contextMenu.Items.Add(menuItemCopyNameToClipboard);
    }

    private void CopyTextToClipboard(object sender, RoutedEventArgs e)
    {
        // PlacementTarget is the toggle the menu was opened on. Its Content holds the abbreviated
        // display text, so that text is what gets copied, not the full text.
        var text = ((ToggleButton)this._contextMenu!.PlacementTarget).Content?.ToString();
        if (!string.IsNullOrEmpty(text)) Morph.Util.ClipboardHelper.Copy(text, this);
    }
    #region IScrollInfo implementation
    public bool CanVerticallyScroll { get => this._canVerticallyScroll; set => this._canVerticallyScroll = value; }

    public bool CanHorizontallyScroll { get => this._canHorizontallyScroll; set => this._canHorizontallyScroll = value; }

    public double ExtentWidth => this._extent.Width;

    public double ExtentHeight => this._extent.Height;

    public double ViewportWidth => this._viewport.Width;

    public double ViewportHeight => this._viewport.Height;

    public double HorizontalOffset => this._offset.X;

    public double VerticalOffset => this._offset.Y;

    /// <summary>
    /// Returns the rectangle unchanged and does not scroll to bring the element into view.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;

    public ScrollViewer ScrollOwner
    {
        get => this._scrollOwner;
        set
        {
            // Removes the handler from the previous owner so only the current owner triggers
            // refreshes.
            if (this._scrollOwner is not null) this._scrollOwner.ScrollChanged -= OnScrollOwnerScrollChanged;
            this._scrollOwner = value;
            if (this._scrollOwner is not null) this._scrollOwner.ScrollChanged += OnScrollOwnerScrollChanged;
        }
    }

    private void OnScrollOwnerScrollChanged(object sender, ScrollChangedEventArgs e) => RefreshRows();

    /// <summary>
    /// Horizontal scrolling is not supported: the extent width is always 0, so every horizontal
    /// method has no effect.
    /// </summary>
    public void SetHorizontalOffset(double offset)
    {
        // do nothing
    }

    public void SetVerticalOffset(double offset)
    {
        if (this._offset.Y != offset)
        {
            // Clamps the offset to the scrollable range. With 100 rows and 10 visible, 95 becomes
            // 90 and -3 becomes 0; if all rows fit, the offset is always 0.
            if (offset < 0 || this._viewport.Height >= this._extent.Height)
            {
                offset = 0;
            }
            else if (offset + this._viewport.Height > this._extent.Height)
            {
                offset = this._extent.Height - this._viewport.Height;
            }

            this._offset.Y = offset;
        }
        // Runs even when the offset is unchanged, so a call with the same value still recomputes
        // the sizes and rebinds the rows.
        this._scrollOwner.InvalidateScrollInfo();
        InvalidateArrange();
        UpdateSizes();
        RefreshRows();
    }

    public void LineDown()
    {
        // One unit is one row, so a line step moves the list by a single row.
        SetVerticalOffset(VerticalOffset + 1);
    }

    public void LineUp()
    {
        SetVerticalOffset(VerticalOffset - 1);
    }

    public void LineLeft()
    {
        // do nothing
    }

    public void LineRight()
    {

        // do nothing
    }

    public void MouseWheelDown()
    {
        SetVerticalOffset(VerticalOffset + 1);
    }

    public void MouseWheelUp()
    {
        SetVerticalOffset(VerticalOffset - 1);
    }

    public void MouseWheelLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 1);
    }

    public void MouseWheelRight()
    {
        SetHorizontalOffset(HorizontalOffset + 1);
    }

    public void PageDown()
    {
        // ViewportHeight is the number of visible rows, so a page step moves the list by a whole
        // screen of rows.
        SetVerticalOffset(VerticalOffset + ViewportHeight);
    }

    public void PageUp()
    {
        SetVerticalOffset(VerticalOffset - ViewportHeight);
    }

    public void PageLeft()
    {
        SetHorizontalOffset(HorizontalOffset - ViewportWidth);
    }

    public void PageRight()
    {
        SetHorizontalOffset(HorizontalOffset + ViewportWidth);
    }

    private void UpdateSizes()
    {
        UpdateExtent();
        UpdateViewPort();
    }

    private void UpdateExtent()
    {
        // The height is counted in rows rather than pixels, which matches the row-based offset.
        this._extent = new Size(0, this.GetRowCount());
    }

    private void UpdateViewPort()
    {
        // For example, a 205-pixel scroll viewer gives floor(205 / 20) = 10 rows, limited to the
        // total row count.
        this._numberOfVisibleElements = (int)Math.Floor(this.ScrollOwner.ActualHeight / 20);
        if (this._numberOfVisibleElements > this._totalCount) this._numberOfVisibleElements = this._totalCount;
        this._startIndex = (int)VerticalOffset;
        // Pulls the first row back so the last window ends at the last data row; with 100 rows, 10
        // visible and offset 95, the start index becomes 90.
        if (this._startIndex + this._numberOfVisibleElements > this.GetRowCount())
            this._startIndex = this.GetRowCount() - this._numberOfVisibleElements;
        this._viewport = new Size(0, this._numberOfVisibleElements);
    }
    #endregion
}

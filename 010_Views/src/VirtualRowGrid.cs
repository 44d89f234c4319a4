/*
 * Shows a long list by building only as many row controls as fit in the scroll owner's height,
 * then rebinding them to item indexes as the list scrolls. Row content comes from index-based
 * callbacks, and edits go back through other callbacks, with the item index carried in each
 * control's Tag. Scrolling is counted in rows: the extent height is the row count, the viewport
 * height is the number of built rows and the vertical offset is the first item shown. The sources,
 * the read-only flag and ScrollOwner must be set before RebuildLayout, which does nothing until
 * the grid has a size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls;
using Morph.Wpf.Common.Utils;
using Views;

internal sealed class VirtualRowGrid : Grid, IScrollInfo
{
    /// <summary>
    /// Chooses the row layout. False gives a checkbox plus a text box or secondary text; true gives
    /// a label, a text box and a peek button. Only RebuildLayout and RefreshRows read it, so
    /// changing it takes a rebuild.
    /// </summary>
    private bool isReadOnly;

    /// <summary>
    /// The sources are called with an item index, not a grid row. When a source is null, that part
    /// of the row is left empty or unset.
    /// </summary>
    private Func<int, bool> isCheckedSource;

    private Func<int, string> textSource;

    private Func<int, string> valueSource;

    private Func<int, string> tooltipSource;

    /// <summary>
    /// The callbacks receive the item index read from the sender's Tag.
    /// </summary>
    private Action<int, bool> checkedChanged;

    private Action<int, string> textChanged;

    private Action<int> actionClicked;

    private int rowCount;

    /// <summary>
    /// Item index shown in grid row 0, taken from the vertical offset by truncation.
    /// </summary>
    private int firstVisibleRow;

    private int lastVisibleRow;

    /// <summary>
    /// Number of 26-pixel rows that fit in the scroll owner, capped at rowCount. RebuildLayout
    /// builds this many grid rows.
    /// </summary>
    private int screenHeight;

    private bool canVerticallyScroll;

    private bool canHorizontallyScroll;

    private ScrollViewer scrollOwner;

    /// <summary>
    /// Offsets and sizes are counted in rows, not pixels. X and the widths stay zero because
    /// horizontal scrolling is ignored.
    /// </summary>
    private Point screenOffset = new Point(0, 0);

    private Size extentSize = new Size(0, 0);

    private Size viewportSize = new Size(0, 0);

    public VirtualRowGrid()
    {
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        // Once makes Tab enter the grid a single time and leave on the next Tab, instead of
        // stepping through every row control.
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Once);
    }

    public bool GetIsReadOnly()
    {
        return this.isReadOnly;
    }

    public void SetIsReadOnly(bool b)
    {
        this.isReadOnly = b;
    }

    public Func<int, bool> GetIsCheckedSource()
    {
        return this.isCheckedSource;
    }

    public void SetIsCheckedSource(Func<int, bool> b)
    {
        this.isCheckedSource = b;
    }

    public Func<int, string> GetTextSource()
    {
        return this.textSource;
    }

    public void SetTextSource(Func<int, string> b)
    {
        this.textSource = b;
    }

    public Func<int, string> GetValueSource()
    {
        return this.valueSource;
    }

    public void SetValueSource(Func<int, string> b)
    {
        this.valueSource = b;
    }

    public Func<int, string> GetTooltipSource()
    {
        return this.tooltipSource;
    }

    public void SetTooltipSource(Func<int, string> b)
    {
        this.tooltipSource = b;
    }

    public Action<int, bool> GetCheckedChanged()
    {
        return this.checkedChanged;
    }

    public void SetCheckedChanged(Action<int, bool> b)
    {
        this.checkedChanged = b;
    }

    public Action<int, string> GetTextChanged()
    {
        return this.textChanged;
    }

    public void SetTextChanged(Action<int, string> b)
    {
        this.textChanged = b;
    }

    public Action<int> GetActionClicked()
    {
        return this.actionClicked;
    }

    public void SetActionClicked(Action<int> b)
    {
        this.actionClicked = b;
    }

    public int GetRowCount()
    {
        return this.rowCount;
    }

    /// <summary>
    /// Recomputes the extent and visible rows straight away, so the scroll bar range follows the
    /// new count. Unless more rows are needed than are built, the row controls are not rebound
    /// until RefreshRows runs.
    /// </summary>
    public void SetRowCount(int b)
    {
        this.rowCount = b;
        this.UpdateScrollInfo();
        // Builds new controls only when more rows now fit than exist. When the count falls, the
        // extra grid rows stay until the next rebuild.
        if (this.screenHeight > this.RowDefinitions.Count)
        {
            this.RebuildLayout(false);
        }
    }

    public void RebuildLayout(bool resetOffset)
    {
        // Does nothing before the grid has a size, so a later call has to build the rows.
        if (ActualWidth == 0 || ActualHeight == 0)
        {
            return;
        }

        this.ColumnDefinitions.Clear();
        // Two equal halves hold the label and the value; read-only mode adds an auto column for
        // the peek button.
        this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
        this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
        if (this.GetIsReadOnly())
        {
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        // Every row control is discarded here and recreated below with fresh handlers.
        this.Children.Clear();
        this.RowDefinitions.Clear();
        // True scrolls back to the first item. False keeps the offset, which UpdateScrollInfo
        // turns into the first visible row.
        if (resetOffset)
        {
            this.screenOffset.Y = 0;
        }

        // Needs ScrollOwner to be set, because UpdateScrollInfo reads its height to fix
        // screenHeight before the loop runs.
        this.ScrollOwner.InvalidateScrollInfo();
        this.UpdateScrollInfo();

        for (int y = 0; y <= (this.screenHeight - 1); y++)
        {
            // The 26-pixel height matches the divisor in UpdateScreenHeightAndVisibleRows.
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

            if (!this.GetIsReadOnly())
            {
                CheckBox cb = new CheckBox
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)this.FindResource("Morph.CommonStyles.CheckBox.Edit"),
                    Margin = new Thickness(5, 1, 0, 1),
                    Content = new EllipsisTextBlock
                    {
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };

                // These handlers take effect only once RefreshRows has tagged the box; before that
                // Tag is null and OnCheckboxChange returns early.
                cb.Checked += this.OnCheckboxChange;
                cb.Unchecked += this.OnCheckboxChange;
                WpfUtil.AddToGrid(cb, this, 0, this.RowDefinitions.Count - 1, 1, 1);
            }
            else
            {
                WpfUtil.AddToGrid(
                    new TextBlock
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(5, 1, 0, 1)
                    },
                    this,
                    0,
                    this.RowDefinitions.Count - 1,
                    1,
                    1);
            }

            // Column 1 holds the text box in both modes. In editable mode a secondary text block
            // shares the same cell, and only one of the two is visible.
            WpfUtil.AddToGrid(
                new ActionTextBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(5, 1, 5, 1),
                    Height = 24
                },
                this,
                1,
                this.RowDefinitions.Count - 1,
                1,
                1);

            if (!this.GetIsReadOnly())
            {
                WpfUtil.AddToGrid(
                    new TextBlock
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(5, 1, 0, 1),
                        Foreground = (Brush)this.FindResource("Morph.CommonStyles.TextBlock.Secondary.Default")
                    },
                    this,
                    1,
                    this.RowDefinitions.Count - 1,
                    1,
                    1);
            }

            if (this.GetIsReadOnly())
            {
                // Read-only mode: column 2 gets a button that reports its row's item index through
                // actionClicked.
                ImageButton ib = new ImageButton
                {
                    ToolTip = Morph.CSContracts.Localization.Localizer.Localize("PrinterControl.PrinterList.PampPeek"),
                    Image = ResourceLoader.GetImage("PrinterControl.PrinterList.PampPeek"),
                    Width = 24,
                    Height = 24,
                    ImageWidth = 16,
                    ImageHeight = 16,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 1, 5, 1),
                    ImageMargin = 1
                };
                ib.Click += this.OnButtonClick;

                WpfUtil.AddToGrid(ib, this, 2, this.RowDefinitions.Count - 1, 1, 1);
            }
        }

        // Gives the new controls their Tags and content straight away.
        this.RefreshRows();
    }

    public void RefreshRows()
    {
        for (int idx = 0; idx <= this.screenHeight - 1; idx++)
        {
            // Grid row idx shows item firstVisibleRow + idx; with an offset of 12, grid row 0
            // shows item 12.
            int itemIdx = idx + this.firstVisibleRow;

            // SingleOrDefault throws if a row held two controls of one type, so RebuildLayout adds
            // only one of each type per row.
            ActionTextBox txt =
                this.Children.OfType<ActionTextBox>().SingleOrDefault(b => Grid.GetRow(b) == idx);
            TextBlock tbk = this.Children.OfType<TextBlock>().SingleOrDefault(b => Grid.GetRow(b) == idx);

            // A missing value source or a null result binds an empty string.
            string contents = this.GetValueSource()?.Invoke(itemIdx) ?? string.Empty;
            if (txt != null)
            {
                // The handler is detached while Text is set, so rebinding is not reported to
                // textChanged as an edit.
                txt.TextChanged -= this.OnRowTextboxChange;
                txt.Text = contents;
                txt.TextChanged += this.OnRowTextboxChange;
                txt.Tag = itemIdx;
            }

            // In read-only mode this is the column 0 label, whose text is replaced by the text
            // source further down.
            if (tbk != null)
            {
                tbk.Text = contents;
                tbk.Tag = itemIdx;
            }

            if (!this.GetIsReadOnly())
            {
                CheckBox cb =
                    this.Children.OfType<CheckBox>().SingleOrDefault(b => Grid.GetRow(b) == idx);
                if (cb != null)
                {
                    ((TextBlock)cb.Content).Text = this.GetTextSource()?.Invoke(itemIdx);
                    cb.ToolTip = this.GetTooltipSource()?.Invoke(itemIdx);
                    // Detaching around the IsChecked assignment keeps rebinding from calling
                    // checkedChanged.
                    cb.Checked -= this.OnCheckboxChange;
                    cb.Unchecked -= this.OnCheckboxChange;
                    cb.IsChecked = this.GetIsCheckedSource()?.Invoke(itemIdx);
                    cb.Checked += this.OnCheckboxChange;
                    cb.Unchecked += this.OnCheckboxChange;
                    cb.Tag = itemIdx;
                    // A checked box shows the text box and an unchecked one shows the secondary
                    // text. With no checked source, IsChecked is null, so both calls get false.
                    WpfUtil.SetVisibility(cb.IsChecked == true, txt);
                    WpfUtil.SetVisibility(cb.IsChecked == false, tbk);
                }
            }
            else
            {
                TextBlock label = this.Children.OfType<TextBlock>().SingleOrDefault(b => Grid.GetRow(b) == idx);
                if (label != null)
                {
                    label.Text = this.GetTextSource()?.Invoke(itemIdx);
                    label.ToolTip = this.GetTooltipSource()?.Invoke(itemIdx);
                }

                ImageButton ib =
                    this.Children.OfType<ImageButton>().SingleOrDefault(b => Grid.GetRow(b) == idx);
                if (ib != null)
                {
                    ib.Tag = itemIdx;
                }
            }
        }
    }

    private void OnCheckboxChange(object sender, RoutedEventArgs e)
    {
        CheckBox chk = (CheckBox)sender;

        // Tag stays null until RefreshRows first binds the box.
        if (chk.Tag == null)
        {
            return;
        }

        // Tag holds the item index, so the matching text box and text block are found by Tag
        // rather than by grid row.
        int row = (int)chk.Tag;
        this.GetCheckedChanged()?.Invoke(row, chk.IsChecked == true);

        ActionTextBox txt = this.Children.OfType<ActionTextBox>().SingleOrDefault(b => Convert.ToInt32(b.Tag) == row);
        TextBlock tbk = this.Children.OfType<TextBlock>().SingleOrDefault(b => Convert.ToInt32(b.Tag) == row);
        if (txt != null)
        {
            WpfUtil.SetVisibility(chk.IsChecked == true, txt);
        }

        if (tbk != null)
        {
            WpfUtil.SetVisibility(chk.IsChecked == false, tbk);
        }
    }

    private void OnRowTextboxChange(object sender, TextChangedEventArgs e)
    {
        ActionTextBox txt = (ActionTextBox)sender;

        // An untagged text box has not been bound yet, so no edit is reported.
        if (txt.Tag == null)
        {
            return;
        }

        int row = (int)txt.Tag;
        this.GetTextChanged()?.Invoke(row, txt.Text);
    }

    private void OnButtonClick(object sender, RoutedEventArgs e)
    {
        ImageButton b = (ImageButton)sender;
        if (b.Tag == null)
        {
            return;
        }

        int row = (int)b.Tag;

        // The callback may change the rows, so the extent is recomputed and the offset clamped to
        // the range 0 through extent minus viewport. With 12 rows, 10 shown and an offset of 5,
        // the offset becomes 2. The second UpdateScrollInfo moves firstVisibleRow to the clamped
        // offset.
        this.GetActionClicked()?.Invoke(row);
        this.UpdateScrollInfo();
        this.screenOffset.Y = Math.Max(0, Math.Min(this.screenOffset.Y, this.extentSize.Height - this.viewportSize.Height));
        this.UpdateScrollInfo();
        this.ScrollOwner.InvalidateScrollInfo();
        // A changed number of fitting rows needs new controls; otherwise the existing controls are
        // rebound.
        if (this.screenHeight != this.RowDefinitions.Count)
        {
            this.RebuildLayout(false);
        }
        else
        {
            this.RefreshRows();
        }
    }

    /* IScrollInfo */

    /* Getters and Setters */

    public bool CanVerticallyScroll
    {
        get
        {
            return this.canVerticallyScroll;
        }

        set
        {
            this.canVerticallyScroll = value;
        }
    }

    public bool CanHorizontallyScroll
    {
        get
        {
            return this.canHorizontallyScroll;
        }

        set
        {
            this.canHorizontallyScroll = value;
        }
    }

    public double ExtentWidth
    {
        get
        {
            return this.extentSize.Width;
        }
    }

    public double ExtentHeight
    {
        get
        {
            return this.extentSize.Height;
        }
    }

    public double ViewportWidth
    {
        get
        {
            return this.viewportSize.Width;
        }
    }

    public double ViewportHeight
    {
        get
        {
            return this.viewportSize.Height;
        }
    }

    public double HorizontalOffset
    {
        get
        {
            return this.screenOffset.X;
        }
    }

    public double VerticalOffset
    {
        get
        {
            return this.screenOffset.Y;
        }
    }

    /// <summary>
    /// Returns the rectangle unchanged and does not scroll to bring the visual into view.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        return rectangle;
    }

    public ScrollViewer ScrollOwner
    {
        get
        {
            return this.scrollOwner;
        }

        // Each assignment moves the ScrollChanged subscription to the new owner.
        set
        {
            if (this.scrollOwner != null)
            {
                this.scrollOwner.ScrollChanged -= this.ScrollOwner_ScrollChanged;
            }

            this.scrollOwner = value;
            if (this.scrollOwner != null)
            {
                this.scrollOwner.ScrollChanged += this.ScrollOwner_ScrollChanged;
            }
        }
    }

    public void SetHorizontalOffset(double offset)
    {
        /* nothing to do */
    }

    public void SetVerticalOffset(double offset)
    {
        // Clamps to the range 0 through extent minus viewport, counted in rows. With 30 rows and
        // 10 shown, a request of 25 becomes 20 and a negative request becomes 0. When all rows
        // fit, the offset is set to 0.
        if (this.screenOffset.Y != offset)
        {
            if ((offset < 0) || (this.viewportSize.Height >= this.extentSize.Height))
            {
                offset = 0;
            }
            else
            {
                if ((offset + this.viewportSize.Height) > this.extentSize.Height)
                {
                    offset = this.extentSize.Height - this.viewportSize.Height;
                }
            }

            this.screenOffset.Y = offset;
        }

        // Rebinds even when the offset is unchanged. UpdateScrollInfo must run before RefreshRows
        // so that firstVisibleRow follows the new offset; a fractional offset such as 2.7 starts
        // from item 2.
        this.scrollOwner.InvalidateScrollInfo();
        this.InvalidateArrange();
        this.UpdateScrollInfo();
        this.RefreshRows();
    }

    public void LineDown()
    {
        // Moves by one row, since offsets count rows.
        this.SetVerticalOffset(this.VerticalOffset + 1);
    }

    public void LineUp()
    {
        this.SetVerticalOffset(this.VerticalOffset - 1);
    }

    public void LineLeft()
    {
        /* nothing to do */
    }

    public void LineRight()
    {
        /* nothing to do */
    }

    public void MouseWheelDown()
    {
        // The wheel also moves one row per call.
        this.SetVerticalOffset(this.VerticalOffset + 1);
    }

    public void MouseWheelUp()
    {
        this.SetVerticalOffset(this.VerticalOffset - 1);
    }

    public void MouseWheelLeft()
    {
        // Horizontal wheel and page calls change nothing, because SetHorizontalOffset ignores its
        // argument.
        this.SetHorizontalOffset(this.HorizontalOffset - 1);
    }

    public void MouseWheelRight()
    {
        this.SetHorizontalOffset(this.HorizontalOffset + 1);
    }

    public void PageDown()
    {
        // A page is the viewport height, which is screenHeight rows.
        this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
    }

    public void PageUp()
    {
        this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
    }

    public void PageLeft()
    {
        this.SetHorizontalOffset(this.HorizontalOffset - this.ViewportWidth);
    }

    public void PageRight()
    {
        this.SetHorizontalOffset(this.HorizontalOffset + this.ViewportWidth);
    }

    /* Class methods */

    private void UpdateScrollInfo()
    {
        this.UpdateExtentSize();
        this.UpdateScreenHeightAndVisibleRows();
    }

    private void UpdateExtentSize()
    {
        // The extent height is the row count; the width stays 0.
        this.extentSize = new Size(0, this.GetRowCount());
    }

    private void UpdateScreenHeightAndVisibleRows()
    {
        // A 200-pixel-high owner fits floor(200 / 26) = 7 rows; with only 4 items the count drops
        // to 4.
        this.screenHeight = (int)Math.Floor(this.ScrollOwner.ActualHeight / 26);
        if (this.screenHeight > this.rowCount)
        {
            this.screenHeight = this.rowCount;
        }

        // Truncating the offset gives the index of the first item shown.
        this.firstVisibleRow = (int)this.VerticalOffset;
        this.lastVisibleRow = this.firstVisibleRow + this.screenHeight - 1;
        this.viewportSize = new Size(0, this.screenHeight);
    }

    private void ScrollOwner_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Any scroll change reported by the owner rebinds the visible rows.
        this.RefreshRows();
    }
}

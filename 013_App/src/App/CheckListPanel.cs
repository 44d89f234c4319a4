/*
 * Builds a scrolling, bordered list of check items with one grid row per item: an optional icon
 * sits in the first column and the check item in the second. Each item's tag is the text it was
 * added with, and checking or unchecking an item raises itemChecked or itemUnchecked with that
 * tag. The buttons list mirrors the rows in insertion order, so the index methods refer to the
 * order items were added until ClearItems resets everything. The hasSelection flag, exposed as
 * GetExpanded, makes ValidateSelection demand at least one checked item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Util = Morph.CSContracts.Util;
using ScrollContainer = Views.ScrollContainer;

namespace App {
internal sealed class CheckListPanel : UserControl {
    private bool hasSelection = false;
    private readonly ScrollContainer scroller;
    private readonly Border contentBorder;
    private readonly Grid contentGrid;
    private StringEventHandler itemChecked;
    private StringEventHandler itemUnchecked;
    /// <summary>
    /// Row index equals list index because each AddItem adds exactly one row and one item.
    /// </summary>
    private List<CheckItem> buttons = new List<CheckItem>();
    /// <summary>
    /// Fixed pixel height for new rows; null gives auto-sized rows.
    /// </summary>
    private int? rowHeight = null;
    /// <summary>
    /// Margin applied to items created after it is set.
    /// </summary>
    private Thickness contentMargin = new Thickness(5d, 0, 0, 0);
    public CheckListPanel() {
        contentGrid = new Grid();
        // Column 0 is auto-sized for icons, and column 1 takes the remaining width for the check
        // items.
        WpfUtil.AddGridColumns(contentGrid, GridLength.Auto, new GridLength(1d, GridUnitType.Star));
        this.scroller = ControlFactory.Create(contentGrid, false, new Thickness(1), ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, (Brush)null);
        this.contentBorder = ControlFactory.Create(scroller, "#FFAFC4D7", "#FFC3D6E8", (Thickness?)null, (Thickness?)null, new CornerRadius(2), (Thickness?)null);
        this.Content = contentBorder;
    }

    /// <summary>
    /// ValidateSelection reads this flag to decide whether an empty selection is an error.
    /// </summary>
    public bool GetExpanded() {
        return this.hasSelection;
    }
    public void SetExpanded(bool value) {
        this.hasSelection = value;
    }
    public int? GetRowHeight() {
        return this.rowHeight;
    }
    public void SetRowHeight(int? value) {
        this.rowHeight = value;
    }
    /// <summary>
    /// The shown text gets subText on a second line while the tag stays the plain text, so two
    /// items with the same text share a tag.
    /// </summary>
    public void AddItem(string text, bool isChecked, string subText, ImageSource icon) {
        contentGrid.RowDefinitions.Add(new RowDefinition { Height = rowHeight == null ? GridLength.Auto : new GridLength(rowHeight.Value) });
        CheckItem newButton = ControlFactory.Create(ControlFactory.Create(text + (string.IsNullOrWhiteSpace(subText) ? string.Empty : "\n" + subText), new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, (Brush)null, (double?)null), isChecked, this.contentMargin, text, HorizontalAlignment.Left, VerticalAlignment.Center, new RoutedEventHandler(buttonClick), new RoutedEventHandler(buttonUnclick));
        this.buttons.Add(newButton);
        WpfUtil.AddToGrid(newButton, contentGrid, 1, this.contentGrid.RowDefinitions.Count - 1, 1, 1);
        if (icon != null) {
            //ensure it won't collide with the text
            var icon1 = ControlFactory.Create(icon, icon.Width, icon.Height, new Thickness(0, 0, 3, 0), HorizontalAlignment.Left, VerticalAlignment.Center, (string)null);
            WpfUtil.AddToGrid(icon1, contentGrid, 0, this.contentGrid.RowDefinitions.Count - 1, 1, 1);
        }
    }
    public void AddItems(IEnumerable<string> items) {
        foreach (var item in items) {
            AddItem(item, false, null, null);
        }
    }
    private void buttonClick(object sender, RoutedEventArgs e) {
        var tag = ((CheckItem)sender).Tag as string;
        RaiseItemChecked(tag);
    }
    private void buttonUnclick(object sender, RoutedEventArgs e) {
        var tag = ((CheckItem)sender).Tag as string;
        RaiseItemUnchecked(tag);
    }

    public void ClearItems() {
        // Removes icons and items and drops the row definitions, so the next AddItem starts again
        // at row 0.
        this.contentGrid.Children.Clear();
        this.contentGrid.RowDefinitions.Clear();
        this.buttons = new List<CheckItem>();
    }
    public void CheckAll() {
        foreach (var test in this.buttons) {
            var check = test.IsChecked;
            if (check == false) {
                test.IsChecked = true;
            }
        }
    }
    public void UncheckAll() {
        foreach (var b in this.buttons) {
            if (b.IsChecked == true) {
                b.IsChecked = false;
            }
        }
    }
    /// <summary>
    /// Only items whose IsChecked is true count; unchecked and indeterminate (null) items are
    /// skipped.
    /// </summary>
    public List<string> GetCheckedTags() {
        var result = new List<string>();
        foreach (var b in this.buttons) {
            if (b.IsChecked == true) {
                result.Add((string)b.Tag);
            }
        }
        return result;
    }

    /// <summary>
    /// Matches by tag and sets every item's state, so items whose tag is absent from selections
    /// become unchecked.
    /// </summary>
    public void SetCheckedIndexes(List< string> selections) {
        foreach (var sel in this.buttons) {
            var tag = sel.Tag.ToString();
            sel.IsChecked = selections.Contains(tag);
        }
    }

    public List<int> GetCheckedIndexes() {
        var result = new List<int>();
        for (int index = 0; index <= this.buttons.Count - 1; index++) {
            bool? checked1 = buttons[index].IsChecked;
            // True only when IsChecked is true; e.g. states true, null, false, true give indexes 0
            // and 3.
            if (checked1.GetValueOrDefault() & checked1.HasValue) {
                result.Add(index);
            }
        }
        return result;
    }

    /// <summary>
    /// Only checks items: listed indexes are turned on, all others keep their state, and indexes
    /// outside the list are ignored.
    /// </summary>
    public void SetCheckedIndexes(List<int> indices) {
        for (int index = 0; index <= this.buttons.Count - 1; index++) {
            if (indices.Contains(index)) {
                this.buttons[index].IsChecked = true;
            }
        }
    }

    /// <summary>
    /// With the flag off any selection passes. With it on and nothing checked, the first item gets
    /// focus, an error naming requestText is shown, and false is returned.
    /// </summary>
    public bool ValidateSelection(string requestText) {
        if (this.GetExpanded() == true && this.GetCheckedTags().Count == 0) {
            this.FocusFirstItem();
            MessageDisplay.Error("You must select at least one option for " + requestText + '.', this);
            return false;
        }
        return true;
    }
    /// <summary>
    /// With no items, focus goes to the panel itself.
    /// </summary>
    public void FocusFirstItem() {
        if (this.HasItems()) {
            this.buttons.First().Focus();
            return;
        }
        this.Focus();
    }
    public bool HasItems() {
        return !Util.CollectionUtil.IsListNullOrEmpty(this.buttons);
    }
    /// <summary>
    /// Border and scroller margin change at once, but the item margin affects only items added
    /// after this call.
    /// </summary>
    public void SetHighlighted(bool mustSelect) {
        this.contentBorder.BorderThickness = mustSelect ? new Thickness(1) : new Thickness(0);
        this.scroller.Margin = mustSelect ? new Thickness(2) : new Thickness(0);
        contentMargin = mustSelect ? new Thickness(5, 0, 0, 0) : new Thickness(0);
    }

    /// <summary>
    /// Handlers receive the tag of the item that was checked or unchecked.
    /// </summary>
    public void AddItemCheckedHandler(StringEventHandler handler) {
        itemChecked += handler;
    }
    public void RemoveItemCheckedHandler(StringEventHandler handler) {
        itemChecked -= handler;
    }
    public void AddItemUncheckedHandler(StringEventHandler handler) {
        itemUnchecked += handler;
    }
    public void RemoveItemUncheckedHandler(StringEventHandler handler) {
        itemUnchecked -= handler;
    }

    protected void RaiseItemChecked(StringEventArgs args) {
        itemChecked?.Invoke(this, args);
    }
    protected void RaiseItemChecked(string tag) {
        RaiseItemChecked(new StringEventArgs(tag));
    }
    protected void RaiseItemUnchecked(StringEventArgs args) {
        itemUnchecked?.Invoke(this, args);
    }
    protected void RaiseItemUnchecked(string tag) {
        RaiseItemUnchecked(new StringEventArgs(tag));
    }
}
}

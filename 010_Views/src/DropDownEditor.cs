/*
 * Shows a list of strings in a popup under a toggle button and reports a pick through the Changed
 * handlers. CreateContent builds the MissableItemSelector that every other member uses, so it must
 * have run before SetItems or any selection method is called. SetItems fills the selector and then
 * sizes the popup to fit it. Opening the popup focuses the selector; Enter or a mouse release
 * commits and closes, while Escape only closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Views;

internal sealed class DropDownEditor : PopupToggleButton
{
    /// <summary>
    /// Assigned only in CreateContent and null until then.
    /// </summary>
    private MissableItemSelector selector;

    private EventHandler changed;

    public DropDownEditor()
    {
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        this.selector.SetSelectedIndex(this.GetSelectedIndex());
    }

    protected override UIElement CreateContent()
    {
        this.selector = new MissableItemSelector
        {
            Focusable = false,
            BorderThickness = new Thickness(0d)
        };

        this.selector.KeyUp += this.OnSelectorKeyUp;
        // Any mouse release over the list commits, so a single click both selects and closes.
        this.selector.MouseUp += this.OnMouseUp;
        return this.selector;
    }

    protected override void OnOpened(EventArgs e)
    {
        // Marks the current index as selected and focuses the grid before base.OnOpened runs.
        this.selector.SetItemSelected(this.selector.GetSelectedIndex(), true);
        this.selector.FocusGrid();
        this.selector.RefreshFocusVisuals();
        base.OnOpened(e);
    }

    private void OnSelectorKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            this.CommitAndClose();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            // Escape closes without raising Changed, so listeners keep the previous value.
            this.Close();
            e.Handled = true;
        }
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        this.CommitAndClose();
        e.Handled = true;
    }

    public void SetItems(IEnumerable<string> items, IEnumerable<string> values, bool flag)
    {
        this.selector.SetItems(items, values, flag);
        this.UpdateHeight();
        this.UpdateWidth();
    }

    public void SetItems(IEnumerable items, Func<object, bool> predicate)
    {
        this.selector.SetItemsByPredicate(items, predicate);
        this.UpdateHeight();
        this.UpdateWidth();
    }

    private void CommitAndClose()
    {
        // Closes before raising, so Changed handlers run with the popup already shut.
        this.Close();
        this.RaiseChanged(EventArgs.Empty);
    }

    private void UpdateHeight()
    {
        double height;
        // An empty list gets a fixed height of 50.
        if (this.selector.HasItems())
        {
            // Up to 20 items, the popup is as tall as the items plus 4. Past 20 it stops at 20
            // rows and the list scrolls. With a ScrollStep of 20, 5 items give 104 and 30 items
            // give 404.
            if (this.selector.GetItems().Count <= 20)
            {
                height = this.selector.GetItems().Count * this.selector.ScrollStep + 4d;
            }
            else
            {
                height = 20d * this.selector.ScrollStep + 4d;
            }
        }
        else
        {
            height = 50d;
        }

        this.popup.Height = height;
    }

    public void UpdateWidth()
    {
        // Scroll bar space is added only past 20 items, which matches the row cap in UpdateHeight.
        double scrollBarWidth = this.selector.GetItems() != null && this.selector.GetItems().Count > 20
            ? GridHost.GetScrollBarWidth()
            : 0d;
        double columnWidth = this.selector.GetColumnWidth(this.selector.Columns[0], 200d);
        double totalWidth = columnWidth + scrollBarWidth;
        // Keeps the popup at least 80 wide by widening the column. A 50-wide column with a 17-wide
        // scroll bar totals 67, so the column becomes 63 and the popup 80.
        if (totalWidth < 80d)
        {
            this.selector.Columns[0].Width = 80d - scrollBarWidth;
            totalWidth = 80d;
        }
        else
        {
            this.selector.Columns[0].Width = columnWidth;
        }

        this.popup.Width = totalWidth;
    }

    public int GetSelectedIndex()
    {
        return this.selector.GetSelectedIndex();
    }

    public void SetSelectedIndex(int index)
    {
        this.selector.SetSelectedIndex(index);
    }

    public string GetSelectedValue()
    {
        return this.selector.GetSelectedText();
    }

    public string GetText()
    {
        return this.selector.GetBindingPath();
    }

    public void SetText(string text)
    {
        this.selector.SetBindingPath(text);
    }

    public void AddChangedHandler(EventHandler value)
    {
        // Lock-free add: combines the handler with a snapshot of the field and swaps the result in
        // only if the field still holds that snapshot. It retries when another thread changed the
        // field between the read and the exchange.
        EventHandler original;
        EventHandler comparand = this.changed;
        do
        {
            original = comparand;
            EventHandler combined = (EventHandler)Delegate.Combine(original, value);
            comparand = Interlocked.CompareExchange(ref this.changed, combined, original);
        } while (comparand != original);
    }

    public void RemoveChangedHandler(EventHandler value)
    {
        // Same retry loop as AddChangedHandler, removing instead of combining.
        EventHandler original;
        EventHandler comparand = this.changed;
        do
        {
            original = comparand;
            EventHandler combined = (EventHandler)Delegate.Remove(original, value);
            comparand = Interlocked.CompareExchange(ref this.changed, combined, original);
        } while (comparand != original);
    }

    protected void RaiseChanged(EventArgs e)
    {
        // Reads the field once; with no handlers nothing is called.
        this.changed?.Invoke(this, e);
    }
}

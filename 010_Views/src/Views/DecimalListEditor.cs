/*
 * A WPF editor for a list of decimals that keeps one row per value in the backing
 * DecimalCollection. Each row is a numeric box with a delete button. The position of a row among
 * the panel's rows is also its index in that collection, so every add, remove and edit path works
 * out the index from that position. Values arrive through SetValues, the add button, typing, or a
 * clipboard paste that is parsed on a background thread and is capped by MaxCount. Owners learn of
 * changes through the ValuesReplaced, EditCommitted, ItemsChanged and ClipboardStateChanged
 * notifications.
 */
namespace Views;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Morph.Util;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using WpfUtil = Morph.CSContracts.Util.WpfUtil;

internal sealed partial class DecimalListEditor : UserControl
{
    /// <summary>
    /// The backing list. Row i in _panel shows Decimals[i], and RebuildRows restores that match
    /// after the list is swapped or cleared.
    /// </summary>
    private DecimalCollection Decimals = new();
    private readonly StackPanel _panel = new();
    private readonly IconLabel _buttonAdd;
    /// <summary>
    /// Read back through IsRequired. When true, ValidateEntries rejects an empty list.
    /// </summary>
    private bool _showBlankEntry = true;

    /// <summary>
    /// Raised on every keystroke edit and on SetValues. Owners subscribe through the Add/Remove
    /// handler methods, not through a public event.
    /// </summary>
    private EventHandler? _valuesReplaced;
    private EventHandler? _editCommitted;

    /// <summary>
    /// Static, so the decimal separator and the legacy-import choice are shared by every instance
    /// of the editor.
    /// </summary>
    private static DecimalSeparator _decimalSeparator = default;
    private static bool _legacyImportEnabled = false;

    public DecimalListEditor()
    {
        // The clipboard monitor is a shared singleton. Subscribing only while loaded means an
        // unloaded editor is no longer reached through it.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        Grid grid = new();
        // The grid gets three auto-sized rows. The value rows go into one cell and the add button
        // into the one after it.
        WpfUtil.AddGridRows(grid, GridLength.Auto, GridLength.Auto, GridLength.Auto);
        Content = grid;

        WpfUtil.AddToGrid(_panel, grid, 0, 1, 1, 1);

        _buttonAdd = ControlFactory.CreateImageTextButton(Rs.CmdAddExist, ResourceLoader.GetImage(IconPath.ADD_BLACK), null, 25, 16, 16,
            new Thickness(0, 3, 0, 3), null, HorizontalAlignment.Center, VerticalAlignment.Center, null, Orientation.Horizontal, null, ButtonAdd_Click);
        WpfUtil.AddToGrid(_buttonAdd, grid, 0, 2, 1, 1);

        // Builds the initial rows from the empty starting collection. This also sets the add and
        // remove buttons' enabled state.
        RebuildRows();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ClipboardMonitor.Instance.ClipboardChanged += OnClipboardChanged;
    }
    private void OnUnloaded(object sender, RoutedEventArgs e) => ClipboardMonitor.Instance.ClipboardChanged -= OnClipboardChanged;
    private void OnClipboardChanged(object? sender, EventArgs e) => OnClipboardStateChanged(e);

    /// <summary>
    /// Re-populates our control to contain what's actually in Decimals.
    /// </summary>
    public void RebuildRows()
    {
        // Every row is discarded and rebuilt from Decimals, so any text typed but not yet stored
        // is lost.
        _panel.Children.Clear();

        foreach (decimal item in Decimals)
        {
            Add(item);
        }

        // Must run after the rows exist, because it reaches the remove buttons through _panel's
        // rows.
        UpdateEnabledState();
    }

    /// <summary>
    /// Adds an item to our UI.
    /// </summary>
    /// <returns>The TextBox added in the UI.</returns>
    private NumericTextBox Add(decimal? value)
    {
        DockPanel panel = ControlFactory.CreateDockPanel(true, null, null);
        NumericTextBox tb = ControlFactory.CreateDecimalTextBox(null, new Thickness(0, 3, 0, 3), true, null, null,
            HorizontalAlignment.Stretch, VerticalAlignment.Center, Ctrl_TextChanged);
        tb.ShowButtons = false;
        tb.LostFocus += Ctrl_LostFocus;
        tb.Value = value;

        ImageButton btn = ControlFactory.CreateImageButton(ResourceLoader.GetImage(IconPath.COMMON_DELETE_ROW), _Rs.ListRemoveThisItem, 24, 24, 16, 16,
            null, null, null, true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, RemoveButton_Click);
        btn.ImageMargin = 2;
        DockPanel.SetDock(tb, Dock.Left);
        DockPanel.SetDock(btn, Dock.Right);
        // The button is docked right and added before the box, so the box fills the remaining
        // width on the left.
        panel.Children.Add(btn);
        panel.Children.Add(tb);

        _panel.Children.Add(panel);
        return tb;
    }

    /// <summary>
    /// Checks whether any of the decimal controls are empty or contain null values.
    /// Used for checking before saving we don't save incomplete data.
    /// </summary>
    /// <returns>True if values are OK.</returns>
    public bool ValidateEntries(string itemName, string listName, Action? onIssueFound)
    {
        // A required list must hold at least one value. In that case the add button is focused,
        // because there is no row to point the user to.
        if (IsRequired() && CollectionUtil.IsListNullOrEmpty(Decimals))
        {
            onIssueFound?.Invoke();
            _buttonAdd.Focus();
            MessageDialogs.ShowError(_Rs.PleaseProvideValueForX(listName), this);
            return false;
        }

        // A blank box fails even though Decimals holds 0 for it, because Ctrl_TextChanged stores a
        // null value as the decimal default.
        foreach (DockPanel pnl in _panel.Children.OfType<DockPanel>())
        {
            NumericTextBox? tb = pnl.Children.OfType<NumericTextBox>().FirstOrDefault();
            if (tb != null && string.IsNullOrWhiteSpace(tb.Text))
            {
                onIssueFound?.Invoke();
                tb.Focus();
                // The error text is the list name with its first letter upper-cased, followed by a
                // resolved resource string.
                MessageDialogs.ShowError(StringUtil.UppercaseFirst(listName) + ResourceStrings.ResolveString(548578393), this);
                return false;
            }
        }

        // Duplicates are checked only when ValidationEnabled is false, which matches the
        // property's meaning of "allow duplicates".
        if (!ValidationEnabled)
        {
            if (!CheckForDuplicateValues(Decimals, GetDuplicateControl, itemName, listName, onIssueFound))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first row's box whose value equals the given one, or null. It is used to focus
    /// the offending entry.
    /// </summary>
    private NumericTextBox? GetDuplicateControl(decimal value)
    {
        foreach (DockPanel pnl in _panel.Children.OfType<DockPanel>())
        { 
            NumericTextBox? tb = pnl.Children.OfType<NumericTextBox>().FirstOrDefault();
            if (tb != null && tb.Value == value)
            {
                return tb;
            }
        }
        return null;
    }

    /// <summary>
    /// Fails when a value stands more than once in the list (1.0 and 1.00 being the same value): it runs the issue
    /// callback, focuses the first box holding the first repeated value and names the repeated values.
    /// </summary>
    private static bool CheckForDuplicateValues(IEnumerable<decimal> values, Func<decimal, Control?> valueToControl,
        string itemName, string listName, Action? onIssueFound)
    {
        // GroupBy keeps the order in which values first appear, and decimal equality ignores
        // trailing zeros. For example, [2, 5, 2.0, 5, 7] gives duplicates [2, 5], and the box
        // holding the first 2 is focused.
        var duplicates = values.GroupBy(v => v).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (duplicates.Count == 0)
        {
            return true;
        }

        onIssueFound?.Invoke();
        Control? control = valueToControl(duplicates[0]);
        control?.Focus();
        MessageDialogs.ShowError(StringUtil.UppercaseFirst(listName) + " holds the same " + itemName + " more than once: " +
            string.Join(", ", duplicates), control);
        return false;
    }

    private void ButtonAdd_Click(object sender, RoutedEventArgs e)
    {
        // The handler is detached while the control edits Decimals itself, and it is reattached
        // afterwards.
        Decimals.CollectionChanged -= Items_CollectionChanged;
        decimal value = default;
        // A new entry starts at 0 in both the list and its box. The text is selected so that
        // typing replaces it.
        Decimals.Add(value);
        NumericTextBox tb = Add(value);
        tb.SelectAll();
        tb.Focus();

        Decimals.CollectionChanged += Items_CollectionChanged;
        UpdateEnabledState();
        OnItemsChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Remove row/item button clicked.
    /// </summary>
    private void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        Decimals.CollectionChanged -= Items_CollectionChanged;

        ImageButton button = (ImageButton)sender;

        DockPanel pnl = (DockPanel)button.Parent;
        // The clicked row's position among the DockPanel rows is its index in Decimals. For this
        // to hold, both lists must stay in the same order.
        int index = _panel.Children.OfType<DockPanel>().ToList().IndexOf(pnl);

        // The item is removed from Decimals before the row is removed from _panel, because the
        // index was taken from _panel while the row was still in it.
        Decimals.RemoveAt(index);
        _panel.Children.Remove(pnl);

        Decimals.CollectionChanged += Items_CollectionChanged;

        UpdateEnabledState();
        OnItemsChanged(EventArgs.Empty);
    }

    private void Ctrl_TextChanged(object sender, TextChangedEventArgs e)
    {
        Decimals.CollectionChanged -= Items_CollectionChanged;

        NumericTextBox tb = (NumericTextBox)sender;
        DockPanel p = (DockPanel)tb.Parent;
        // The index is found the same way as in RemoveButton_Click. A box not yet placed in a row
        // gives -1 and is skipped.
        int index = _panel.Children.OfType<DockPanel>().ToList().IndexOf(p);
        if (index > -1)
        {
            // An empty or unparseable box is stored as 0. ValidateEntries still catches it through
            // the blank text.
            Decimals[index] = tb.Value ?? default;
            OnValuesReplaced(EventArgs.Empty);
        }

        Decimals.CollectionChanged += Items_CollectionChanged;
    }

    private void Ctrl_LostFocus(object sender, RoutedEventArgs e)
    {
        OnEditCommitted(EventArgs.Empty);
    }

    /// <summary>
    /// Returns the live collection itself, so changes made through it are not shown until
    /// RebuildRows runs.
    /// </summary>
    public DecimalCollection GetValues()
    {
        return Decimals;
    }

    public void SetValues(DecimalCollection value)
    {
        // The handler is moved from the old collection to the new one. Rows are rebuilt before the
        // handler is attached to the new collection.
        if (Decimals != null)
        {
            Decimals.CollectionChanged -= Items_CollectionChanged;
        }

        Decimals = value;
        RebuildRows();

        if (Decimals != null)
        {
            Decimals.CollectionChanged += Items_CollectionChanged;
        }

        // Raised after the rows match the new list, so handlers see the replaced values.
        OnValuesReplaced(EventArgs.Empty);
    }

    public bool IsRequired()
    {
        return _showBlankEntry;
    }

    public void SetRequired(bool value)
    {
        _showBlankEntry = value;
    }

    /// <summary>
    /// Sets whether this control allows duplicate entries (true) or requires they all be unique (false).
    /// </summary>
    public bool ValidationEnabled { get; set; } = true;

    public int? MinCount { get; set; } = null;

    public int? MaxCount { get; set; } = null;

    public string GetText()
    {
        return _buttonAdd.Text;
    }

    public void SetText(string text)
    {
        _buttonAdd.Text = text;
    }

    private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
    }

    private void UpdateEnabledState()
    {
        if (MaxCount != null)
        {
            // For example, with MaxCount 3 the add button turns off once the list holds 3 values.
            _buttonAdd.IsEnabled = Decimals.Count < MaxCount.Value;
        }
        if (MinCount != null)
        {
            foreach (DockPanel pnl in _panel.Children.OfType<DockPanel>())
            {
                ImageButton? button = pnl.Children.OfType<ImageButton>().FirstOrDefault();
                if (button != null)
                {
                    // Delete buttons are enabled only while Count is above MinCount. For example,
                    // with MinCount 1 and a single value, that value cannot be removed.
                    WpfUtil.EnableControls(Decimals.Count > MinCount.Value, button);
                }
            }
        }
    }

    public void Clear2()
    {
        // Clears the current collection in place, so the same instance stays in use.
        GetValues().Clear();
        RebuildRows();
        OnItemsChanged(EventArgs.Empty);
    }

    public bool HasValues()
    {
        return !CollectionUtil.IsListNullOrEmpty(Decimals);
    }

    public bool IsEntryEnabled()
    {
        return _buttonAdd.IsEnabled;
    }

    /// <summary>
    /// Sets whether the add button is enabled (or not).
    /// </summary>
    public void SetEntryEnabled(bool value)
    {
        _buttonAdd.IsEnabled = value;
    }

    /// <summary>
    /// Copy the values to the clipboard.
    /// </summary>
    /// <param name="separator">The text between each value when they are concatented for the
    /// clipboard.</param>
    public void CopyToClipboard(string separator)
    {
        if (CanCopy())
        {
            // Values are joined with their default decimal formatting.
            ClipboardHelper.Copy(string.Join(separator, Decimals), this);
        }
    }

    /// <summary>
    /// Pastes values from the clipboard.
    /// </summary>
    public async Task PasteFromClipboardAsync()
    {
        if (!HasClipboardText())
        {
            return;
        }

        // Tracks whether the blocking dialog is open, so the catch block closes it only then.
        bool blockingShown = false;
        try
        {
            DecimalSeparator decimalSeparator = GetDecimalSeparator();
            bool isSquash = false;
            // The dialog can change the decimal separator for this paste only, and it also picks
            // the thousands separator and whether the pasted list replaces the current one.
            // Cancelling leaves everything unchanged.
            bool dialogDone = PasteListDialog.ShowPasteListDialog(ref decimalSeparator, out ThousandSeparator thousandsSeparator,
                ref isSquash, out bool isSquashEntireList, false, Window.GetWindow(this));
            if (!dialogDone)
            {
                return;
            }

            // A missing MaxCount means no limit.
            int maxEntries = MaxCount ?? int.MaxValue;

            string text = Clipboard.GetText();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            DialogLauncher.ShowBlockingDialog(_Rs.ProcessingPleaseWait, null, Window.GetWindow(this), 200);
            blockingShown = true;
            // Parsing runs off the UI thread while the blocking dialog is shown. The static flag
            // chooses which parsing driver is used.
            Morph.FSContracts.Dataset ds = await Task.Run(() =>
            {
                if (IsLegacyImportEnabled())
                {
                    return ClipboardTextImportDriver.ParseDataset(text, true,
                        new TextSeparator(TextSeparatorType.Comma), decimalSeparator, thousandsSeparator);
                }
                else
                {
                    return NewClipboardTextImportDriver.ParseDataset(text, true,
                    new TextSeparator(TextSeparatorType.Comma), decimalSeparator, thousandsSeparator);
                }
            });

            // The blocking dialog is closed before any message box below can open.
            DialogLauncher.OnDialogClosed();
            blockingShown = false;
            if (ds.IsEmpty)
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowInformation(_Rs.ClipboardContainsNoData, this);
                return;
            }

            // combine everything into one list
            List<decimal> items = new();
            decimal temp;
            bool failedConversion = false;
            // Reads cells RefCell(0, i) for i from 0 up to the smaller of ds.Length and
            // maxEntries. Any cell that is not a number aborts the whole paste and leaves the list
            // unchanged.
            for (int i = 0; i < Math.Min(ds.Length, maxEntries); i++)
            {
                Cell samplePivotCell = ds.RefCell(0, i);
                if (samplePivotCell is Cell.Number numpc)
                {
                    temp = numpc.Item;
                    items.Add(temp);
                }
                else
                {
                    failedConversion = true;
                    break;
                }
            }
            Mouse.OverrideCursor = null;
            if (failedConversion)
            {
                MessageDialogs.ShowError(_Rs.PastedItemsNotDecimalsSoCannotPaste, this);
                return;
            }

            // Replace mode. For example, with MaxCount 5 and 8 values pasted, the list becomes the
            // first 5 values and the user is told only 5 were processed.
            if (isSquashEntireList)
            {
                DecimalCollection data = new();
                foreach (decimal item in items.Take(maxEntries))
                {
                    data.Add(item);
                }

                SetValues(data);
                UpdateEnabledState();
                OnItemsChanged(EventArgs.Empty);
                if (ds.Length > maxEntries)
                {
                    MessageDialogs.ShowInformation(_Rs.OnlyFirstXDecimalsProcessed(maxEntries), this);
                }
            }
            else
            {
                // add
                DecimalCollection data = GetValues().Clone();

                // determine how many we can cope with from what's pasted:
                int numAddable = items.Count;
                // For example, with 3 values held, MaxCount 5 and 4 values pasted, numAddable is
                // 2. A list already at MaxCount gives 0 or less, and nothing is pasted.
                if (data.Count + items.Count > maxEntries)
                {
                    numAddable = maxEntries - data.Count;
                }

                // if we can't add any then user gets to know about it now
                if (numAddable <= 0)
                {
                    MessageDialogs.ShowError(_Rs.CannotPasteDecimalsAsExceedMax(maxEntries), this);
                }
                else
                {
                    for (int i = 0; i < numAddable; i++)
                    {
                        data.Add(items[i]);
                    }

                    SetValues(data);
                    UpdateEnabledState();
                    OnItemsChanged(EventArgs.Empty);
                    // Compares against ds.Length, not items.Count. In the example above, 2 is not
                    // 4, so the user is told only 2 were added.
                    if (numAddable != ds.Length)
                    {
                        string plural = (numAddable == 1) ? _Rs.AddedDecimal : _Rs.ValuesHaveBeenAdded;
                        MessageDialogs.ShowInformation(_Rs.OnlyFirstQtyItemsOutOfXProcessed(
                            ContractsUtil.QuantityString(numAddable, _Rs.Df2pDecimal), plural, maxEntries), this);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            if (blockingShown)
            {
                DialogLauncher.OnDialogClosed();
            }
            // Any exception from parsing or updating resets the cursor and reports the problem.
            // The list is left as it was if the failure came before SetValues.
            Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(_Rs.ProblemOccurredPasting + ex.Message, this);
        }
    }

    public bool CanCopy()
    {
        return !CollectionUtil.IsListNullOrEmpty(Decimals);
    }

    /// <summary>
    /// Returns a value indicating if the clipboard contains text.
    /// </summary>
    /// <returns></returns>
    public bool HasClipboardText()
    {
        // Only checks for text. Whether that text parses is decided later, in
        // PasteFromClipboardAsync.
        return WpfUtil.ClipboardContainsText();
    }

    public void AddValuesReplacedHandler(EventHandler handler)
    {
        _valuesReplaced += handler;
    }

    public void RemoveValuesReplacedHandler(EventHandler handler)
    {
        _valuesReplaced -= handler;
    }

    public void AddEditCommittedHandler(EventHandler handler)
    {
        _editCommitted += handler;
    }

    public void RemoveEditCommittedHandler(EventHandler handler)
    {
        _editCommitted -= handler;
    }

    public event EventHandler? ItemsChanged;

    public event EventHandler? ClipboardStateChanged;

    protected void OnValuesReplaced(EventArgs e)
    {
        // Handlers run synchronously in subscription order. The sender is this editor.
        _valuesReplaced?.Invoke(this, e);
    }

    protected void OnEditCommitted(EventArgs e)
    {
        _editCommitted?.Invoke(this, e);
    }

    protected void OnItemsChanged(EventArgs e)
    {
        // Raised for structural changes: add, remove, clear and paste. It is not raised for typed
        // edits.
        ItemsChanged?.Invoke(this, e);
    }

    protected void OnClipboardStateChanged(EventArgs e)
    {
        // Forwarded from ClipboardMonitor while the control is loaded, so owners can refresh paste
        // availability.
        ClipboardStateChanged?.Invoke(this, e);
    }

    /// <summary>
    /// The decimal separator to use when pasting data in.
    /// </summary>
    public static DecimalSeparator GetDecimalSeparator()
    {
        return _decimalSeparator;
    }

    public static void SetDecimalSeparator(DecimalSeparator value)
    {
        // Takes effect for the next paste in every editor instance, because the value is static.
        _decimalSeparator = value;
    }

    public static bool IsLegacyImportEnabled()
    {
        return _legacyImportEnabled;
    }

    public static void SetLegacyImportEnabled(bool value)
    {
        _legacyImportEnabled = value;
    }
}

/*
 * Edits an ordered list of strings as rows, each with a text box and a remove button, stacked
 * above an add button. The bound StringCollection holds the data, and rows map to entries by
 * position. Changes made from outside the control rebuild every row through the collection's
 * CollectionChanged subscription. The control's own add, remove and edit handlers detach that
 * subscription around their writes and reattach it afterwards. An optional maximum count drives
 * the add button, and the clipboard methods copy the list or paste the first column of parsed
 * text, either replacing the list or appending to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Util;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using StringCollection = Morph.CSContracts.StringCollection;

namespace App.Controls;

internal sealed partial class StringListEditor : UserControl
{
    #region Fields
    private readonly Grid _grdParentGrid;
    /// <summary>
    /// Holds one DockPanel per entry, in the same order as _dataList. Handlers find an entry's
    /// index by a row's position among the DockPanel children, so the two sequences must stay
    /// aligned.
    /// </summary>
    private readonly StackPanel _panel = new StackPanel();
    private readonly global::Views.IconLabel _btnAdd;
    /// <summary>
    /// The initial empty collection never gets a CollectionChanged subscription; only collections
    /// passed to SetItems are subscribed.
    /// </summary>
    private StringCollection _dataList = new StringCollection();
    /// <summary>
    /// Supplies the value of a new row; while null, the add button inserts an empty string.
    /// </summary>
    private Func<Task<string>> _OnGetDataHandler;
    /// <summary>
    /// Null means unlimited, and UpdateDataCollection then leaves the add button alone.
    /// </summary>
    private int? _MaxCount;
    /// <summary>
    /// Set once SetReadOnly has run; from then on SetItems reapplies _requestValidationOn to
    /// rebuilt rows and SetMaxItems stops changing the add button.
    /// </summary>
    private bool _requestValidationSet;
    private bool _requestValidationOn;
    /// <summary>
    /// These four action settings are stored so that rows created later by AddFld get the same text
    /// box action as existing rows.
    /// </summary>
    private ImageSource _actionImage;
    private Func<string, string> _actionFormatter;
    private string _actionToolTip = string.Empty;
    private bool _actionEnabled = true;
    /// <summary>
    /// Static, so one value is shared by every instance of the control.
    /// </summary>
    private static bool _sharedFlag;
    private EventHandler _itemsChanged;
    private EventHandler _focusLost;
    private EventHandler _clipboardChanged;
    #endregion

    #region Form Level Lifecycle Events

    public StringListEditor()
    {
        // Subscribing only while loaded stops the long-lived ClipboardMonitor.Instance from
        // holding a delegate to an unloaded control, and loading again resubscribes.
        Loaded += (s, e) => ClipboardMonitor.Instance.ClipboardChanged += OnClipboardChanged;
        Unloaded += (s, e) => ClipboardMonitor.Instance.ClipboardChanged -= OnClipboardChanged;

        _grdParentGrid = new Grid();
        WpfUtil.AddGridRows(_grdParentGrid, GridLength.Auto, GridLength.Auto, GridLength.Auto);
        Content = _grdParentGrid;

        WpfUtil.AddToGrid(_panel, _grdParentGrid, 0, 1, 1, 1);

        // Add Button
        var addText = ResourceStrings.GetString(-1182740269);
        var addImage = IconLoader.LoadImage(ResourceStrings.GetString(-1182736599));
        _btnAdd = ControlFactory.CreateImageTextButton(addText, addImage, null, 25, 16, 16, new Thickness(0, 3, 0, 3), null,
            HorizontalAlignment.Center, VerticalAlignment.Center, null, Orientation.Horizontal, null, OnAddItemClicked);
        WpfUtil.AddToGrid(_btnAdd, _grdParentGrid, 0, 2, 1, 1);

        // Builds zero rows for the initial empty list.
        RefreshItems();
    }

    private void OnClipboardChanged(object sender, EventArgs e)
    {
        OnClipboardChangedNotified(e);
    }

    #endregion


    #region Gettters & Setters

    public StringCollection GetItems() => _dataList;

    public void SetItems(StringCollection value)
    {
        // Detaching first keeps the old collection from rebuilding this control after it has been
        // replaced; removing a handler that was never added does nothing.
        if (_dataList != null) _dataList.CollectionChanged -= OnItemsSourceCollectionChanged;

        _dataList = value;
        // Rows are rebuilt before the new subscription exists, so the rebuild itself cannot
        // trigger another one.
        RefreshItems();

        if (_dataList != null)
        {
            _dataList.CollectionChanged += OnItemsSourceCollectionChanged;
        }

        // Rebuilt rows start editable with visible buttons, so a read-only state set earlier is
        // applied to them again.
        if (_requestValidationSet)
        {
            SetReadOnly(_requestValidationOn);
        }

        // Raises only the items-changed handlers, not ListChanged.
        OnItemsChanged(EventArgs.Empty);
    }

    public bool RequireEntries { get; set; } = true;

    public bool ValidateEntries { get; set; } = true;

    public bool AllowEmptyEntries { get; set; } = true;

    /// <summary>
    /// Maximum number of items in the list. Null for unlimited.
    /// </summary>
    public int? GetMaxItems() => _MaxCount;

    public void SetMaxItems(int? value)
    {
        // Removing a limit re-enables the add button because UpdateDataCollection only sets it
        // while a limit exists. Example: max 3 with 3 items disables the button, and setting null
        // then turns it back on.
        var hadMax = _MaxCount != null;
        _MaxCount = value;
        if (!_requestValidationSet)
        {
            if (hadMax && value == null)
            {
                _btnAdd.IsEnabled = true;
            }
            UpdateDataCollection();
        }
    }

    public string NewItemText
    {
        get => _btnAdd.Text;
        set => _btnAdd.Text = value;
    }

    public static bool GetSharedFlag() => _sharedFlag;

    public static void SetSharedFlag(bool value)
    {
        _sharedFlag = value;
    }

    #endregion

    #region Public Interface to be used programmatically

    /// <summary>
    /// Function that supplies the value of a newly added item.
    /// </summary>
    public Func<Task<string>> GetItemProvider() => _OnGetDataHandler;

    public void SetItemProvider(Func<Task<string>> value)
    {
        _OnGetDataHandler = value;
    }

    /// <summary>
    /// Recreates all subordinate fields in this control based on current data collection
    /// </summary>
    public void RefreshItems()
    {
        // remove all current child fields
        _panel.Children.Clear();

        // add new child fields that represent all of the current data collection
        foreach (string valueText in _dataList)
        {
            // Each AddFld call focuses its new box, so after a rebuild the last row's box is the
            // one that ends up focused.
            AddFld(valueText);
        }
        UpdateDataCollection();
    }

    public void ClearItems()
    {
        // For a subscribed collection, Clear raises CollectionChanged, which rebuilds the rows to
        // none before ListChanged fires.
        GetItems().Clear();
        OnListChanged(EventArgs.Empty);
    }

    public bool HasItems() => !CollectionUtil.IsListNullOrEmpty(_dataList);

    public bool IsNewItemEnabled() => _btnAdd.IsEnabled;

    public void SetNewItemEnabled(bool value)
    {
        _btnAdd.IsEnabled = value;
    }

    public bool HasMultipleItems() => _dataList != null && _dataList.Count > 1;

    public bool ShowItemsDialog()
    {
        // The dialog works on the list itself, with the window that contains this control as its
        // owner; its result is returned as is.
        return SelectionDialog<string>.ShowSelector(GetItems(), string.Empty, ResourceStrings.GetString(-1182736609),
            ResourceStrings.GetString(-1182736527), null, null, Window.GetWindow(this));
    }

    public void SetItemFormatting(ImageSource image, string toolTip, Func<string, string> formatter)
    {
        _actionImage = image;
        _actionToolTip = toolTip;
        _actionFormatter = formatter;

        // Existing rows are reconfigured only when a formatter is given. A null formatter is still
        // stored, so rows added later get no action.
        if (_actionFormatter != null)
        {
            foreach (var dockPanel in _panel.Children.OfType<DockPanel>())
            {
                dockPanel.Children.OfType<ActionTextBox>().FirstOrDefault()?.ConfigureAsyncAction(_actionImage, _actionToolTip, formatter);
            }
        }
    }

    public void SetItemsEditable(bool value)
    {
        // Stored for later rows too, but AddFld applies it only when a formatter is set.
        _actionEnabled = value;

        foreach (var dockPanel in _panel.Children.OfType<DockPanel>())
        {
            dockPanel.Children.OfType<ActionTextBox>().FirstOrDefault()?.SetActionEnabled(value);
        }
    }

    #endregion


    #region Validation Functions
    /// <summary>
    /// Runs three checks in order: a required list must not be empty, blank entries are rejected if
    /// disallowed, and duplicates are checked when ValidateEntries is false. The first failure
    /// invokes onFailed, focuses the offending control, shows an error and returns false.
    /// </summary>
    public bool CanCommit(string fieldName, string itemsName, Action onFailed)
    {
        // Validation: Empty data
        if (RequireEntries && CollectionUtil.IsListNullOrEmpty(_dataList))
        {
            onFailed?.Invoke();
            _btnAdd.Focus();
            MessageDialogs.ShowError(ResourceStrings.GetString(-1182736578) + itemsName + ResourceStrings.GetString(-1182738545), this);
            return false;
        }

        // Validation: Empty item values
        if (!AllowEmptyEntries)
        {
            // The blank check reads each row's box text rather than the collection, and it stops
            // at the first whitespace-only or empty row.
            foreach (var dockPanel in _panel.Children.OfType<DockPanel>())
            {
                var box = dockPanel.Children.OfType<ActionTextBox>().FirstOrDefault();
                if (box != null && string.IsNullOrWhiteSpace(box.Text))
                {
                    onFailed?.Invoke();
                    box.Focus();
                    MessageDialogs.ShowError(StringUtil.UppercaseFirst(itemsName) + ResourceStrings.GetString(-1182741612), this);
                    return false;
                }
            }
        }

        // ValidateEntries acts as AllowDuplicates in the copy App.StringListEditor: true, the default, lets equal
        // entries through, and false checks them.
        if (!ValidateEntries && !DuplicateNameValidator.ValidateValues(_dataList, FindTextBox, fieldName, itemsName, onFailed))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches by exact, case-sensitive string equality and returns the first row found, so among
    /// duplicates the earliest row wins; returns null when nothing matches.
    /// </summary>
    private TextBox FindTextBox(string text)
    {
        foreach (var dockPanel in _panel.Children.OfType<DockPanel>())
        {
            var box = dockPanel.Children.OfType<ActionTextBox>().FirstOrDefault();
            if (box != null && box.Text == text)
            {
                return box;
            }
        }
        return null;
    }

    public void SetReadOnly(bool value)
    {
        _requestValidationSet = true;
        _requestValidationOn = value;

        // True hides the add button; false leaves it visible but disabled.
        if (_requestValidationOn)
        {
            WpfUtil.SetVisibility(false, _btnAdd);
        }
        else
        {
            WpfUtil.EnableControls(false, _btnAdd);
        }

        // apply to all existing items in panel
        foreach (var dockPanel in _panel.Children.OfType<DockPanel>())
        {
            var box = dockPanel.Children.OfType<ActionTextBox>().FirstOrDefault();
            // Either way the boxes are read-only; value only chooses between hiding and disabling the buttons.
            if (box != null)
            {
                box.IsReadOnly = true;
            }

            // the removal button of the row
            var button = dockPanel.Children.OfType<Button>().FirstOrDefault();
            if (button != null)
            {
                if (value)
                {
                    WpfUtil.SetVisibility(false, button);
                }
                else
                {
                    WpfUtil.EnableControls(false, button);
                }
            }
        }
    }

    #endregion


    #region Data Member Support Functions

    private void AddFld(string text)
    {
        // One row: the remove button docked right and the text box docked left.
        var dockPanel = ControlFactory.CreateDockPanel(true, null, null);

        // The handler-first CreateTextBox gives the App.Controls action text box that the rows are found by (the 010
        // CreateActionTextBox gives the Views one).
        var box = ControlFactory.CreateTextBox(text, null, 24, new Thickness(0, 3, 0, 3), HorizontalAlignment.Stretch,
            VerticalAlignment.Center, OnTextChanged, false);
        // Focus loss in any row is forwarded to the focus-lost handlers without saying which row.
        box.LostFocus += OnLostFocus;
        if (_actionFormatter != null)
        {
            box.ConfigureAsyncAction(_actionImage, _actionToolTip, _actionFormatter);
            box.SetActionEnabled(_actionEnabled);
        }

        var removeImage = IconLoader.LoadImage(ResourceStrings.GetString(-1182736589));
        var removeToolTip = ResourceStrings.GetString(-1182736589);
        var btnRemove = ControlFactory.CreateImageButton(removeImage, removeToolTip, 24, 24, 16, 16, null, null, null, true,
            HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnDataRemoved);
        btnRemove.ImageMargin = 2;

        DockPanel.SetDock(box, Dock.Left);
        DockPanel.SetDock(btnRemove, Dock.Right);
        // Adding the right-docked button first makes the box the last child, so it takes the
        // remaining width when the panel fills its last child.
        dockPanel.Children.Add(btnRemove);
        dockPanel.Children.Add(box);
        _panel.Children.Add(dockPanel);
        box.Focus();
    }

    private void UpdateDataCollection()
    {
        if (GetMaxItems().HasValue)
        {
            // Example: max 3 with 2 items enables the button; with 3 items it is disabled.
            _btnAdd.IsEnabled = _dataList.Count < GetMaxItems().Value;
        }
    }

    private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Any outside change, including add, remove, replace or reset, rebuilds every row from the
        // collection.
        RefreshItems();
    }

    #endregion

    #region Response to Button Events

    /// <summary>
    ///     This event is raised when user clicks on the + icon next to the control.
    ///     This event causes a new child text area to be added to this control for entering a value.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnAddItemClicked(object sender, RoutedEventArgs e)
    {
        // Without this, the Add below would rebuild the rows including the new value, and AddFld
        // would then add a second row for it.
        _dataList.CollectionChanged -= OnItemsSourceCollectionChanged;

        string value = string.Empty;
        if (GetItemProvider() != null)
        {
            try
            {
                // A provider that throws still gets the subscription restored before the exception
                // is rethrown, which in an async void method surfaces on the synchronization
                // context.
                value = await GetItemProvider()();
            }
            catch
            {
                _dataList.CollectionChanged += OnItemsSourceCollectionChanged;
                throw;
            }
            // An empty or null value from the provider cancels the add, leaving the list
            // unchanged.
            if (string.IsNullOrEmpty(value))
            {
                _dataList.CollectionChanged += OnItemsSourceCollectionChanged;
                return;
            }
        }

        // Appending to the collection and then adding a row keeps index positions aligned, and the
        // new row's box gets focus.
        _dataList.Add(value);
        AddFld(value);
        _dataList.CollectionChanged += OnItemsSourceCollectionChanged;

        UpdateDataCollection();
        OnListChanged(EventArgs.Empty);
    }


    /// <summary>
    /// Removes a text field from our List when its removal button is clicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDataRemoved(object sender, RoutedEventArgs e)
    {
        // Detached so that RemoveAt does not rebuild the rows before the clicked row is removed by
        // hand.
        _dataList.CollectionChanged -= OnItemsSourceCollectionChanged;

        // NOTE: sender here is the BUTTON created for each row
        var button = (ImageButton)sender;
        var dockPanel = (DockPanel)button.Parent;

        // Get the index of the dock panel we want to remove
        var indexToRemove = _panel.Children.OfType<DockPanel>().ToList().IndexOf(dockPanel);

        GetItems().RemoveAt(indexToRemove);

        _panel.Children.Remove(dockPanel);

        _dataList.CollectionChanged += OnItemsSourceCollectionChanged;

        UpdateDataCollection();
        OnListChanged(EventArgs.Empty);
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Assigning through the indexer raises CollectionChanged. Without detaching, each
        // keystroke would rebuild all rows and replace the box being typed in.
        _dataList.CollectionChanged -= OnItemsSourceCollectionChanged;

        var box = (ActionTextBox)sender;
        var dockPanel = (DockPanel)box.Parent;

        // which box has changed
        var allDockPanels = _panel.Children.OfType<DockPanel>().ToList();
        var index = allDockPanels.IndexOf(dockPanel);

        // save the text data
        _dataList[index] = box.Text;

        _dataList.CollectionChanged += OnItemsSourceCollectionChanged;

        // Text edits raise only the items-changed handlers; ListChanged is kept for adds, removes,
        // clears and pastes.
        OnItemsChanged(EventArgs.Empty);
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        OnFocusLost(EventArgs.Empty);
    }
    #endregion

    #region Clipboard

    public void CopyItemsToClipboard(string separator)
    {
        if (HasItemsForCopy())
        {
            // Entries are joined in list order, and nothing is copied for an empty list.
            ClipboardHelper.Copy(string.Join(separator, _dataList), this);
        }
    }

    public bool HasItemsForCopy() => !CollectionUtil.IsListNullOrEmpty(_dataList);

    public bool ClipboardHasText() => WpfUtil.ClipboardContainsText();

    /// <summary>
    /// Reads the clipboard as a table and replaces or extends the list with its first column.
    /// </summary>
    /// <returns>The header of the pasted column when the list was replaced, else an empty string</returns>
    public async Task<string> PasteItemsAsync(DecimalSeparator decimalSeparator)
    {
        if (!ClipboardHasText())
        {
            return string.Empty;
        }

        try
        {
            var options = new PasteOptions();
            var header = string.Empty;
            var hasNoHeader = false;
            options.DecimalMark = decimalSeparator;

            // The dialog returns the number marks, whether the text has a header row, and whether
            // to replace the list; cancelling returns an empty string.
            if (!Morph.PasteListDialog.ShowPasteListDialog(ref options.DecimalMark, out options.ThousandsMark, ref hasNoHeader, out var replace, true, Window.GetWindow(this)))
            {
                return string.Empty;
            }

            // With no limit this becomes int.MaxValue. With a header the loop bound maxItems - 1 +
            // 1 still stays at int.MaxValue without overflow.
            var maxItems = GetMaxItems().GetValueOrDefault(int.MaxValue);
            // The clipboard is read again here, after the dialog, in case its text changed while
            // the dialog was open.
            options.ClipboardText = Clipboard.GetText();
            if (string.IsNullOrEmpty(options.ClipboardText))
            {
                return header;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            MainWindowState.ShowProgress(ResourceStrings.GetString(-1182740097), null, Window.GetWindow(this), 200);
            // Parsing runs on a thread-pool thread under a wait cursor and a progress display, so
            // the window stays responsive.
            var dataset = await Task.Run<Dataset>(options.ParseClipboard);
            MainWindowState.HideProgress();

            // Length counts rows here, so a single row marked as a header has no values and only
            // shows a notice.
            if (dataset.IsEmpty || (dataset.Length == 1 && !hasNoHeader))
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowInformation(ResourceStrings.GetString(-1182740144), this);
                return header;
            }

            var values = new List<string>();
            // This reads column 0 and skips row 0 when it is a header. It takes at most maxItems rows
            // from the first value row. Example: 5 rows with a header and maxItems 3 read rows 1 to
            // 3, giving 3 values. Without a header they read rows 0 to 2.
            for (var i = hasNoHeader ? 0 : 1; i <= Math.Min(dataset.Length - 1, maxItems - 1 + (hasNoHeader ? 0 : 1)); i++)
            {
                var cell = dataset.RefCell(0, i);
                values.Add(!cell.IsEmpty ? cell.ToString() : string.Empty);
            }
            Mouse.OverrideCursor = null;

            if (replace)
            {
                // The header is taken from row 0 only when the text was marked as having one, and
                // it is returned only on replace.
                if (!hasNoHeader)
                {
                    var headerCell = dataset.RefCell(0, 0);
                    header = !headerCell.IsEmpty ? headerCell.ToString() : string.Empty;
                }

                var newItems = new StringCollection();
                newItems.AddRange(values.Take(maxItems));
                // SetItems raises the items-changed handlers; ListChanged follows after the
                // add-button state is updated.
                SetItems(newItems);
                UpdateDataCollection();
                OnListChanged(EventArgs.Empty);

                // The size check counts the value rows without the header row, so it shows only when
                // values were left out.
                if (dataset.Length - (hasNoHeader ? 0 : 1) > maxItems)
                {
                    MessageDialogs.ShowInformation($"{ResourceStrings.GetString(-1182740044)}{maxItems}{ResourceStrings.GetString(-1182739993)}", this);
                }
            }
            else
            {
                // Appending happens on a copy that SetItems swaps in, so the current collection is
                // not modified during the loop. Example: 2 existing entries, max 5, 4 values read;
                // countToAdd becomes 3.
                var items = GetItems().Clone();
                var countToAdd = values.Count;
                if (items.Count + values.Count > maxItems)
                {
                    countToAdd = maxItems - items.Count;
                }

                // Zero or fewer happens when the list is already at or past its maximum, and then
                // nothing is added.
                if (countToAdd <= 0)
                {
                    MessageDialogs.ShowError($"{ResourceStrings.GetString(-1182740422)}{maxItems}{ResourceStrings.GetString(-1182738545)}", this);
                }
                else
                {
                    for (var i = 0; i <= countToAdd - 1; i++)
                    {
                        items.Add(values[i]);
                    }
                    SetItems(items);
                    UpdateDataCollection();
                    OnListChanged(EventArgs.Empty);

                    // Compares the added count with the number of value rows. Example: a header
                    // plus 4 rows with only 2 added shows the notice.
                    if (countToAdd != dataset.Length - (hasNoHeader ? 0 : 1))
                    {
                        var verb = countToAdd == 1 ? ResourceStrings.GetString(-1182740312) : ResourceStrings.GetString(-1182740385);
                        MessageDialogs.ShowInformation(
                            $"{ResourceStrings.GetString(-1182740044)}{ContractsUtil.QuantityString(countToAdd, ResourceStrings.GetString(-1182738879))}{ResourceStrings.GetString(-1182743288)}{verb}{ResourceStrings.GetString(-1182740302)}{maxItems}{ResourceStrings.GetString(-1182740280)}",
                            this);
                    }
                }
            }

            return header;
        }
        catch (Exception ex)
        {
            // Any failure while parsing or updating resets the cursor and progress display, shows
            // the message and returns an empty string.
            Mouse.OverrideCursor = null;
            MainWindowState.HideProgress();
            MessageDialogs.ShowError(ResourceStrings.GetString(-1182741954) + ex.Message, this);
            return string.Empty;
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised after adds, removes, clears and pastes, but not after edits to an entry's text.
    /// </summary>
    public event EventHandler ListChanged;

    public void AddItemsChangedHandler(EventHandler handler)
    {
        _itemsChanged += handler;
    }

    public void RemoveItemsChangedHandler(EventHandler handler)
    {
        _itemsChanged -= handler;
    }

    public void AddFocusLostHandler(EventHandler handler)
    {
        _focusLost += handler;
    }

    public void RemoveFocusLostHandler(EventHandler handler)
    {
        _focusLost -= handler;
    }

    public void AddClipboardChangedHandler(EventHandler handler)
    {
        _clipboardChanged += handler;
    }

    public void RemoveClipboardChangedHandler(EventHandler handler)
    {
        _clipboardChanged -= handler;
    }

    protected void OnItemsChanged(EventArgs e)
    {
        // Raised by text edits and by SetItems, and passes this control as the sender.
        _itemsChanged?.Invoke(this, e);
    }

    protected void OnFocusLost(EventArgs e)
    {
        _focusLost?.Invoke(this, e);
    }

    protected void OnListChanged(EventArgs e)
    {
        ListChanged?.Invoke(this, e);
    }

    protected void OnClipboardChangedNotified(EventArgs e)
    {
        _clipboardChanged?.Invoke(this, e);
    }

    #endregion

    #region Extra structures

    private sealed partial class PasteOptions
    {
        /// <summary>
        /// The dialog sets the two marks and the clipboard text is filled in afterwards, all before
        /// parsing starts.
        /// </summary>
        public string ClipboardText;
        public DecimalSeparator DecimalMark;
        public ThousandSeparator ThousandsMark;
    }

    #endregion
}

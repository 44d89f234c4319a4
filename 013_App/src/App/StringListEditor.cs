/*
 * Edits an ordered list of strings in WPF, one row per item, each row a DockPanel holding a text
 * box and a remove button, with an add button below the rows. Rows are rebuilt from the backing
 * StringCollection whenever it raises CollectionChanged, so the position of each DockPanel in the
 * row panel matches its item index. The add, remove and edit handlers detach that listener while
 * they change the collection themselves, so the current rows stay in place instead of being
 * rebuilt. Validation, the optional item cap, read-only mode, and clipboard copy and paste all
 * work on the same collection and row panel. Changes are reported through ItemsModified and
 * through the value-changed, read-only-changed and clipboard-changed handler lists.
 */
using System.Linq;

namespace App;

internal sealed class StringListEditor : System.Windows.Controls.UserControl
{
    readonly System.Windows.Controls.Grid rootGrid;
    readonly AddItemBox addButton;
    /// <summary>
    /// Starts empty; SetItems attaches the collection listener, and the add, remove and edit
    /// handlers attach it again when they finish.
    /// </summary>
    Morph.CSContracts.StringCollection items = new Morph.CSContracts.StringCollection();
    readonly System.Windows.Controls.StackPanel rowsPanel = new System.Windows.Controls.StackPanel();
    System.Func<System.Threading.Tasks.Task<string>> itemSource;
    bool requireItems = true;
    bool allowDuplicates = true;
    bool allowBlankEntries = true;
    /// <summary>
    /// Null means no cap; UpdateAddEnabled changes the add button only while a cap is set.
    /// </summary>
    System.Nullable<int> maxItems;
    /// <summary>
    /// Set once SetReadOnly has run, and readOnlyHidden keeps its argument, so that SetItems can
    /// apply read-only again to newly built rows and SetMaxItems leaves the add button alone.
    /// </summary>
    bool readOnlySet;
    bool readOnlyHidden;
    /// <summary>
    /// These three values, together with showButton, are applied to each text box that AddRow
    /// builds, but only when buttonAction is not null.
    /// </summary>
    System.Windows.Media.ImageSource buttonImage;
    string buttonText = string.Empty;
    System.Func<string, string> buttonAction;
    bool showButton = true;
    /// <summary>
    /// Static, so a single value is shared by every instance; it is read and written only through
    /// GetSharedFlag and SetSharedFlag.
    /// </summary>
    static bool sharedFlag;
    /// <summary>
    /// Private delegate fields that callers reach through the Add and Remove handler methods
    /// instead of through events.
    /// </summary>
    System.EventHandler valueChanged;
    System.EventHandler readOnlyChanged;
    System.EventHandler clipboardChanged;
    public event System.EventHandler ItemsModified;

    /// <summary>
    /// Builds a grid with three auto-height rows that holds the row panel and the add button, then
    /// draws rows for the empty starting collection.
    /// </summary>
    public StringListEditor()
    {
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        rootGrid = new System.Windows.Controls.Grid();
        Morph.Wpf.Common.Utils.WpfUtil.AddGridRows(rootGrid, System.Windows.GridLength.Auto, System.Windows.GridLength.Auto, System.Windows.GridLength.Auto);
        Content = rootGrid;

        Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(rowsPanel, rootGrid, 0, 1);
        var icon = ResourceText.aqa(1453149080);
        var imgSource = ImageLoader.aot(ResourceText.aqa(1453149106));
        addButton = ControlFactory.abx(icon, imgSource, null, 25, 16, 16, new System.Windows.Thickness(0, 3, 0, 3), null, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, null, System.Windows.Controls.Orientation.Horizontal, null, OnAddClick);
        Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(addButton, rootGrid, 0, 2);
        RebuildRows();
    }

    public System.Func<System.Threading.Tasks.Task<string>> GetItemSource()
    {
        return itemSource;
    }

    public void SetItemSource(System.Func<System.Threading.Tasks.Task<string>> source)
    {
        itemSource = source;
    }

    /// <summary>
    /// The control handles the shared ClipboardMonitor event only while it is loaded, and Unloaded
    /// removes the handler, so the singleton does not keep an unloaded control reachable.
    /// </summary>
    void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
    {
        Morph.Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged += OnMonitorClipboardChanged;
    }

    void OnUnloaded(object sender, System.Windows.RoutedEventArgs args)
    {
        Morph.Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged -= OnMonitorClipboardChanged;
    }

    void OnMonitorClipboardChanged(object sender, System.EventArgs args)
    {
        OnClipboardChanged(args);
    }

    /// <summary>
    /// Clears and recreates one row per item in collection order, which keeps row position equal to
    /// item index; each AddRow focuses its text box, so focus ends on the last row.
    /// </summary>
    public void RebuildRows()
    {
        rowsPanel.Children.Clear();
        foreach (var row in items)
        {
            AddRow(row);
        }
        UpdateAddEnabled();
    }

    /// <summary>
    /// The button is added before the text box, and other methods find the text box and the button
    /// by type inside each DockPanel, not by child position.
    /// </summary>
    void AddRow(string text)
    {
        var panel = ControlFactory.abx(true, null, null);
        var tb = ControlFactory.crt(text, null, 24, new System.Windows.Thickness(0, 3, 0, 3), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, OnRowTextChanged, false);
        tb.LostFocus += OnRowLostFocus;
        // The async icon and the clear setting are applied only when an action has been configured
        // through SetButtonImage.
        if (buttonAction != null)
        {
            tb.ConfigureAsyncIcon(buttonImage, buttonText, buttonAction);
            tb.SetClearEnabled(showButton);
        }

        var btnImg = ImageLoader.aot(ResourceText.aqa(1453149112));
        var btn = ControlFactory.abx(btnImg, ResourceText.aqa(1453149112), 24, 24, 16, 16, null, null, null, true, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null, null, OnRemoveClick);
        btn.ImageMargin = 2;

        System.Windows.Controls.DockPanel.SetDock(tb, System.Windows.Controls.Dock.Left);
        System.Windows.Controls.DockPanel.SetDock(btn, System.Windows.Controls.Dock.Right);
        panel.Children.Add(btn);
        panel.Children.Add(tb);
        rowsPanel.Children.Add(panel);
        tb.Focus();
    }

    /// <summary>
    /// Runs three checks in order: required items, blank rows, then duplicates. At the first
    /// failure it invokes onInvalid, moves focus to the place at fault and returns false.
    /// </summary>
    public bool TryValidate(string name, string displayName, System.Action onInvalid)
    {
        if (RequireItems && Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(items))
        {
            // Fokuskan ke tombol tambah.
            onInvalid?.Invoke();
            addButton.Focus();
            MessageDisplay.mz(ResourceText.aqa(1453148237) + displayName + ResourceText.aqa(1453150642), this);
            return false;
        }

        // The blank check reads the row text boxes rather than the collection; for example, rows
        // "a" and " " fail at the second row, because whitespace counts as blank.
        if (!AllowBlankEntries)
        {
            // Cek tidak ada yg kosong.
            foreach (System.Windows.Controls.DockPanel dp in rowsPanel.Children.OfType<System.Windows.Controls.DockPanel>())
            {
                var textBox = dp.Children.OfType<ClearableTextBox>().FirstOrDefault();
                if (textBox != null && string.IsNullOrWhiteSpace(textBox.Text))
                {
                    // Ada yg kosong.
                    onInvalid?.Invoke();
                    textBox.Focus();
                    MessageDisplay.mz(Morph.CSContracts.Util.StringUtil.UppercaseFirst(displayName) + ResourceText.aqa(1453151619), this);
                    return false;
                }
            }
        }

        // The duplicate check is passed FindTextBox so that it can locate the row that holds a
        // given text.
        if (!AllowDuplicates && !ListValidator.aih(items, FindTextBox, name, displayName, onInvalid))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the text box of the first row whose text equals the argument exactly (string == is
    /// ordinal and case-sensitive), or null when no row matches.
    /// </summary>
    System.Windows.Controls.TextBox FindTextBox(string text)
    {
        foreach (System.Windows.Controls.DockPanel dp in rowsPanel.Children.OfType<System.Windows.Controls.DockPanel>())
        {
            var textBox = dp.Children.OfType<ClearableTextBox>().FirstOrDefault();
            if (textBox != null && textBox.Text == text)
            {
                return textBox;
            }
        }
        return null;
    }

    /// <summary>
    /// The item index is the position of the clicked button's DockPanel among the rows; for
    /// example, the remove button on the third row removes items[2]. The item and its panel are
    /// removed while the listener is detached, so the remaining rows keep their text and focus.
    /// </summary>
    void OnRemoveClick(object sender, System.Windows.RoutedEventArgs args)
    {
        // Agar event handler untuk row list item tidak di run.
        items.CollectionChanged -= OnItemsCollectionChanged;

        var imgBtn = (Morph.Controls.ImageButton)sender;
        var dp = (System.Windows.Controls.DockPanel)imgBtn.Parent;
        int index = rowsPanel.Children.OfType<System.Windows.Controls.DockPanel>().ToList().IndexOf(dp);
        GetItems().RemoveAt(index);

        rowsPanel.Children.Remove(dp);

        // Enable event handler untuk row list item di run kembali.
        items.CollectionChanged += OnItemsCollectionChanged;

        UpdateAddEnabled();
        OnItemsModified(System.EventArgs.Empty);
    }

    /// <summary>
    /// With no item source this adds an empty string. With a source it awaits the source's result,
    /// and a null or empty result cancels without any change.
    /// </summary>
    async void OnAddClick(object sender, System.Windows.RoutedEventArgs args)
    {
        items.CollectionChanged -= OnItemsCollectionChanged;
        var tb = string.Empty;
        if (GetItemSource() != null)
        {
            try
            {
                tb = await GetItemSource()();
            }
            catch
            {
                // The listener is attached again before the exception from the item source is
                // rethrown, so a failed add still leaves the rows tracking the collection.
                items.CollectionChanged += OnItemsCollectionChanged;
                throw;
            }

            if (string.IsNullOrEmpty(tb))
            {
                items.CollectionChanged += OnItemsCollectionChanged;
                return;
            }
        }
        items.Add(tb);
        AddRow(tb);
        items.CollectionChanged += OnItemsCollectionChanged;
        UpdateAddEnabled();
        OnItemsModified(System.EventArgs.Empty);
    }

    /// <summary>
    /// Writes the edited text back to the same index with the listener detached, because the
    /// indexer set would otherwise raise CollectionChanged and rebuild every row while the user
    /// types.
    /// </summary>
    void OnRowTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs args)
    {
        items.CollectionChanged -= OnItemsCollectionChanged;

        var iTb = (ClearableTextBox)sender;
        var dp = (System.Windows.Controls.DockPanel)iTb.Parent;
        int index = rowsPanel.Children.OfType<System.Windows.Controls.DockPanel>().ToList().IndexOf(dp);
        // GetItems() -> Ini kan StringCollection. Indexernya pakai set yang membuat
        // event handler OnItemsCollectionChanged di run kalau nilainya berbeda.
        GetItems()[index] = iTb.Text;
        items.CollectionChanged += OnItemsCollectionChanged;

        // An edit raises only the value-changed handlers; ItemsModified is raised for adds,
        // removes, clears and pastes.
        OnValueChanged(System.EventArgs.Empty);
    }

    void OnRowLostFocus(object sender, System.Windows.RoutedEventArgs args)
    {
        OnReadOnlyChanged(System.EventArgs.Empty);
    }

    public Morph.CSContracts.StringCollection GetItems()
    {
        return items;
    }

    /// <summary>
    /// Detaches the old collection, builds rows from the new one and then attaches it, so the
    /// rebuild itself never fires the listener.
    /// </summary>
    public void SetItems(Morph.CSContracts.StringCollection value)
    {
        if (items != null)
        {
            items.CollectionChanged -= OnItemsCollectionChanged;
        }
        items = value;
        RebuildRows();
        if (items != null)
        {
            items.CollectionChanged += OnItemsCollectionChanged;
        }

        // Rows that RebuildRows has just built are editable, so an earlier SetReadOnly call is
        // applied again with the same hide choice.
        if (readOnlySet)
        {
            SetReadOnly(readOnlyHidden);
        }

        OnValueChanged(System.EventArgs.Empty);
    }

    public bool RequireItems
    {
        get { return requireItems; }
        set { requireItems = value; }
    }

    public bool AllowDuplicates
    {
        get { return allowDuplicates; }
        set { allowDuplicates = value; }
    }

    public bool AllowBlankEntries
    {
        get { return allowBlankEntries; }
        set { allowBlankEntries = value; }
    }

    public System.Nullable<int> GetMaxItems()
    {
        return maxItems;
    }

    /// <summary>
    /// Clearing a cap turns the add button on again, because UpdateAddEnabled leaves the button as
    /// it is when there is no cap. For example, a cap of 3 with 3 items disables the button, and
    /// setting the cap to null enables it again. After SetReadOnly, the add button is left
    /// untouched.
    /// </summary>
    public void SetMaxItems(System.Nullable<int> value)
    {
        var hadMax = maxItems != null;
        maxItems = value;
        if (!readOnlySet)
        {
            if (hadMax && value == null)
            {
                addButton.IsEnabled = true;
            }
            UpdateAddEnabled();
        }
    }

    /// <summary>
    /// Reads and writes the text shown on the add button.
    /// </summary>
    public string NewItemText
    {
        get { return addButton.Text; }
        set { addButton.Text = value; }
    }

    /// <summary>
    /// Any change made to the collection from outside this control's handlers, such as ClearItems,
    /// rebuilds all the rows.
    /// </summary>
    void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
        RebuildRows();
    }

    /// <summary>
    /// For example, with a cap of 3 the button is enabled at 2 items and disabled at 3.
    /// </summary>
    void UpdateAddEnabled()
    {
        if (GetMaxItems() != null)
        {
            addButton.IsEnabled = items.Count < GetMaxItems().Value;
        }
    }

    /// <summary>
    /// Clears through the collection itself, so while the listener is attached the row panel is
    /// rebuilt empty.
    /// </summary>
    public void ClearItems()
    {
        GetItems().Clear();
        OnItemsModified(System.EventArgs.Empty);
    }

    public bool HasItems()
    {
        return !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(items);
    }

    public bool IsAddEnabled()
    {
        return addButton.IsEnabled;
    }

    public void SetAddEnabled(bool enabled)
    {
        addButton.IsEnabled = enabled;
    }

    public bool HasMultipleItems()
    {
        return items != null && items.Count > 1;
    }

    /// <summary>
    /// Passes the live collection and the window that hosts this control.
    /// </summary>
    public bool ShowItemsDialog()
    {
        return ListDialogHelper<string>.adz(GetItems(), string.Empty, ResourceText.aqa(1453148268), ResourceText.aqa(1453148282), null, null, System.Windows.Window.GetWindow(this));
    }

    public bool HasItemsCount()
    {
        return !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(items);
    }

    /// <summary>
    /// With hide true, the add button and each row's button are hidden; with hide false they are
    /// disabled instead. In both cases every row text box becomes read-only. Only rows that exist
    /// now are changed, and nothing in this class sets readOnlySet back to false.
    /// </summary>
    public void SetReadOnly(bool hide)
    {
        readOnlySet = true;
        readOnlyHidden = hide;
        if (readOnlyHidden)
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, addButton);
        }
        else
        {
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(false, addButton);
        }

        foreach (System.Windows.Controls.DockPanel dp in rowsPanel.Children.OfType<System.Windows.Controls.DockPanel>())
        {
            var iTb = dp.Children.OfType<ClearableTextBox>().FirstOrDefault();
            if (iTb != null)
            {
                iTb.IsReadOnly = true;
            }

            var btn = dp.Children.OfType<System.Windows.Controls.Button>().FirstOrDefault();
            if (btn != null)
            {
                if (hide)
                {
                    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, btn);
                }
                else
                {
                    Morph.Wpf.Common.Utils.WpfUtil.EnableControls(false, btn);
                }
            }
        }
    }


    /// <summary>
    /// Stores the settings for rows built later. When the action is not null they are also applied
    /// to existing rows; with a null action, existing rows keep their earlier setup.
    /// </summary>
    public void SetButtonImage(System.Windows.Media.ImageSource image, string text, System.Func<string, string> action)
    {
        buttonImage = image;
        buttonText = text;
        buttonAction = action;
        if (buttonAction != null)
        {
            // Set to all existing textboxW
            foreach (System.Windows.Controls.DockPanel dp in rowsPanel.Children.OfType<System.Windows.Controls.DockPanel>())
            {
                dp.Children.OfType<ClearableTextBox>().FirstOrDefault()?.ConfigureAsyncIcon(buttonImage, buttonText, action);
            }
        }
    }

    /// <summary>
    /// Applies to every existing row whether or not an action has been set, while AddRow applies it
    /// only when one has.
    /// </summary>
    public void SetShowButton(bool show)
    {
        showButton = show;
        foreach (System.Windows.Controls.DockPanel dp in rowsPanel.Children.OfType<System.Windows.Controls.DockPanel>())
        {
            dp.Children.OfType<ClearableTextBox>().FirstOrDefault()?.SetClearEnabled(show);
        }
    }

    /// <summary>
    /// For example, items "a" and "b" with separator ", " copy "a, b"; nothing is copied when the
    /// list is null or empty.
    /// </summary>
    public void CopyItems(string separator)
    {
        if (HasItemsCount())
        {
            Morph.Util.ClipboardHelper.Copy(string.Join(separator, items), this);
        }
    }

    /// <summary>
    /// Returns the column-0 value of the first parsed row when that row is kept aside
    /// (sendValueForAllEmpty false) and the paste replaces the list; every other path returns an
    /// empty string. The text is parsed on the thread pool under a wait cursor. busyShown records
    /// whether BusyIndicator.ctb still has to be called if an exception occurs.
    /// </summary>
    public async System.Threading.Tasks.Task<string> PasteFromClipboard(Morph.CSContracts.DecimalSeparator separator)
    {
        var sentValueIfSuccess = string.Empty;
        var busyShown = false;
        if (!ClipboardHasText())
        {
            return sentValueIfSuccess;
        }

        try
        {
            var dsepV = separator;
            Morph.CSContracts.ThousandSeparator tsepV;
            var sendValueForAllEmpty = false;
            // A false result from the dialog ends the paste with no changes; the dialog also sets
            // the separators and chooses between replacing the list and appending to it.
            if (!Morph.PasteListDialog.ShowPasteListDialog(ref dsepV, out tsepV, ref sendValueForAllEmpty, out var addToList, true, System.Windows.Window.GetWindow(this)))
            {
                return sentValueIfSuccess;
            }

            // With no cap, max is int.MaxValue, and the loop bound max - 1 + 1 evaluates as
            // (MaxValue - 1) + 1, so it does not overflow.
            int max = GetMaxItems() ?? int.MaxValue;
            var text = System.Windows.Clipboard.GetText();
            if (!string.IsNullOrEmpty(text))
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                BusyIndicator.aiq(ResourceText.aqa(1453148759), null, System.Windows.Window.GetWindow(this), 200);
                busyShown = true;
                var dataset = await System.Threading.Tasks.Task.Run(() => Morph.FSContracts.Util.Misc.TextToDataset(text, Morph.FSContracts.CharCodeCoverage.all, Morph.FSContracts.Util.CharCodeUtil.StringToCharCode(dsepV), Morph.FSContracts.Util.CharCodeUtil.StringToCharCode(tsepV), null));
                BusyIndicator.ctb();
                busyShown = false;
                // && binds tighter than ||, so this stops on an empty result, or on a single row
                // when that row is kept aside; for example, one clipboard line with
                // sendValueForAllEmpty false leaves no values.
                if (dataset.IsEmpty || dataset.Length == 1 && !sendValueForAllEmpty)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    MessageDisplay.my(ResourceText.aqa(1453148770), this);
                    return sentValueIfSuccess;
                }
                var newValues = new System.Collections.Generic.List<string>();
                // The loop starts at row 1 when the first row is kept aside; with Length 10 and
                // max 5 it reads rows 1 to 5, giving 5 values.
                for (int i = sendValueForAllEmpty ? 0 : 1; i <= System.Math.Min(dataset.Length - 1, max - 1 + (sendValueForAllEmpty ? 0 : 1)); i++)
                {
                    // Only column 0 is read, and empty cells become empty strings, so the rows
                    // keep their positions.
                    var cell = dataset.RefCell(0, i);
                    if (!cell.IsEmpty)
                    {
                        newValues.Add(cell.ToString());
                    }
                    else
                    {
                        newValues.Add(string.Empty);
                    }
                }

                System.Windows.Input.Mouse.OverrideCursor = null;
                // Replace mode: the new values, limited to max, become the whole list through
                // SetItems.
                if (addToList)
                {
                    if (!sendValueForAllEmpty)
                    {
                        var cell = dataset.RefCell(0, 0);
                        var value = !cell.IsEmpty ? cell.ToString() : string.Empty;
                        sentValueIfSuccess = value;
                    }
                    var sc = new Morph.CSContracts.StringCollection();
                    sc.AddRange(newValues.Take(max));
                    SetItems(sc);
                    UpdateAddEnabled();
                    OnItemsModified(System.EventArgs.Empty);
                    // This compares the value rows, without a first row kept aside, against the
                    // maximum, so it is shown only when values were left out.
                    if (dataset.Length - (sendValueForAllEmpty ? 0 : 1) > max)
                    {
                        MessageDisplay.my(string.Format(ResourceText.aqa(1453148686), max), this);
                    }
                }
                else
                {
                    // Append mode adds to the collection returned by Clone, and SetItems then
                    // installs it, so the rows are rebuilt once. For example, with 3 existing
                    // items, max 5 and 4 new values, count becomes 2 and the first 2 values are
                    // appended.
                    var sc = GetItems().Clone();
                    var count = newValues.Count;
                    if (sc.Count + newValues.Count > max)
                    {
                        count = max - sc.Count;
                    }

                    // Zero or less means the list already holds max items, so nothing is added.
                    if (count <= 0)
                    {
                        MessageDisplay.mz(string.Format(ResourceText.aqa(1453148812), max), this);
                        return sentValueIfSuccess;
                    }
                    else
                    {
                        for (var i = 0; i <= count - 1; i++)
                        {
                            sc.Add(newValues[i]);
                        }
                        SetItems(sc);
                        UpdateAddEnabled();
                        OnItemsModified(System.EventArgs.Empty);
                        // Compares the appended count with the number of value rows parsed, so the
                        // message appears only when some of them were left out.
                        if (count != dataset.Length - (sendValueForAllEmpty ? 0 : 1))
                        {
                            var plural = count == 1 ? ResourceText.aqa(1453149050) : ResourceText.aqa(1453149047);
                            MessageDisplay.my(string.Format(ResourceText.aqa(1453148928), Morph.CSContracts.Util.ContractsUtil.QuantityString(count, ResourceText.aqa(1453149076)), plural, max), this);
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // The busy indicator is closed if still open, and the wait cursor is reset.
            if (busyShown)
            {
                BusyIndicator.ctb();
            }
            System.Windows.Input.Mouse.OverrideCursor = null;
            MessageDisplay.mz(ResourceText.aqa(1453150838) + ex.Message, this);
            return string.Empty;
        }

        return sentValueIfSuccess;
    }

    // Return false jika clipboard kosong.
    public bool ClipboardHasText()
    {
        return Morph.Wpf.Common.Utils.WpfUtil.ClipboardContainsText();
    }

    /// <summary>
    /// Static accessors for the flag shared by all instances.
    /// </summary>
    public static bool GetSharedFlag()
    {
        return sharedFlag;
    }

    public static void SetSharedFlag(bool value)
    {
        sharedFlag = value;
    }

    /// <summary>
    /// The handler methods add and remove delegates on the private fields; the On methods below
    /// invoke them only when a delegate has been added.
    /// </summary>
    public void AddValueChangedHandler(System.EventHandler handler)
    {
        valueChanged += handler;
    }

    public void RemoveValueChangedHandler(System.EventHandler handler)
    {
        valueChanged -= handler;
    }

    public void AddReadOnlyChangedHandler(System.EventHandler handler)
    {
        readOnlyChanged += handler;
    }

    public void RemoveReadOnlyChangedHandler(System.EventHandler handler)
    {
        readOnlyChanged -= handler;
    }

    public void AddClipboardChangedHandler(System.EventHandler handler)
    {
        clipboardChanged += handler;
    }

    public void RemoveClipboardChangedHandler(System.EventHandler handler)
    {
        clipboardChanged -= handler;
    }

    protected void OnValueChanged(System.EventArgs e)
    {
        valueChanged?.Invoke(this, e);
    }

    protected void OnReadOnlyChanged(System.EventArgs e)
    {
        readOnlyChanged?.Invoke(this, e);
    }

    protected void OnItemsModified(System.EventArgs e)
    {
        ItemsModified?.Invoke(this, e);
    }

    protected void OnClipboardChanged(System.EventArgs e)
    {
        clipboardChanged?.Invoke(this, e);
    }
}

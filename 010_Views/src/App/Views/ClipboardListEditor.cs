/*
 * Edits a list of strings as a column of text-box rows, each with a delete button, above an add
 * button, and keeps a StringCollection in step with those rows. Rows and collection entries are
 * matched by position. Each handler that edits the list therefore either updates both sides itself
 * while the collection-change handler is detached, or lets that handler rebuild every row from the
 * collection. New entries come from an optional async text source, or from clipboard text parsed
 * into a dataset whose first column supplies the values. Callers listen to the editing, content
 * and clipboard events and call ValidateItems before accepting the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.CSContracts.Actions;
using static Morph.CSContracts.Loc;

namespace App.Views
{
    /// <summary>
    /// Row order in mPnlItems must match entry order in mStrings, because the delete and edit
    /// handlers turn a row's position into a collection index.
    /// </summary>
    internal sealed class ClipboardListEditor : UserControl
    {
        #region Constructor

        public ClipboardListEditor()
        {
            // The clipboard monitor is subscribed on Loaded and unsubscribed on Unloaded, so
            // SetClipboardMonitor has to be called before the control loads for ClipboardChanged
            // to be forwarded.
            Loaded += OnLoaded;
            Unloaded += (_, __) => { if (GetClipboardMonitor() != null) GetClipboardMonitor().ClipboardChanged -= OnClipboardChanged; };

            //
            // Create and setup the grid
            //

            mGrid = new Grid();

            // Three auto-height rows: the item rows go in row 0 and the add button in row 1.
            WpfUtil.AddGridRows(mGrid, GridLength.Auto, GridLength.Auto, GridLength.Auto);
            Content = mGrid;
        
            //
            // Add the stack panel
            //

            WpfUtil.AddToGrid(mPnlItems, mGrid, row: 0, column: 1);

            //
            // Add the add button
            //

            mButtonAdd = ControlFactory.CreateAddButton("EditActionDialog_SetVariableActionControl_PropertyValueLabel".Localize(),
                                                        LabelProvider.GetTextImage(StringLookup.Get(1634154576)),
                                                        width: null, 
                                                        height: 25, 
                                                        imageWidth: 16, 
                                                        imageHeight: 16, 
                                                        margin: new Thickness(left: 0, top: 3, right: 0, bottom: 3), 
                                                        HorizontalAlignment.Center,
                                                        VerticalAlignment.Center,
                                                        null,
                                                        OnDialogAdd);
            WpfUtil.AddToGrid(mButtonAdd, mGrid, row: 1, column: 2);

            // mStrings starts empty, so this only applies the MaxCount rule to the add button.
            RebuildRows();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (GetClipboardMonitor() != null) { GetClipboardMonitor().ClipboardChanged += OnClipboardChanged; }
        }

        private void OnClipboardChanged(object sender, EventArgs e)
        {
            OnClipboardChangedRaised(e);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Rebuilds every row from mStrings in collection order, which restores the position match
        /// between rows and entries after any outside change to the collection.
        /// </summary>
        public void RebuildRows()
        {
            // Clear items
            mPnlItems.Children.Clear();

            // Recreate all items
            foreach (string item in mStrings)
            {
                // AddItem focuses each new text box, so after a rebuild the focus ends on the last
                // row.
                AddItem(item);
            }

            RefreshAddButtonEnabled();
        }

        /// <summary>
        /// Builds one row and appends it at the end of the panel; the caller must add the matching
        /// string at the end of mStrings to keep the positions aligned.
        /// </summary>
        private void AddItem(string text)
        {
            DockPanel dockPanel = new DockPanel() { LastChildFill = true };

            TextBox edtValue = ControlFactory.CreateTextBox(text, null, 24, new Thickness(left: 0, top: 3, right: 0, bottom: 3),
                                                            HorizontalAlignment.Stretch, VerticalAlignment.Center,
                                                            OnItemValueChanged);
            // Leaving a text box raises EditDone, so listeners see one notification per finished
            // edit instead of one per keystroke.
            edtValue.LostFocus += (_, __) => OnEditFinished(EventArgs.Empty);

            var deleteButton = ControlFactory.CreateImageButton(LabelProvider.GetTextImage(Symbols.Cancel), Symbols.Cancel, 24, 24, 16, 16, null, null, HorizontalAlignment.Left, VerticalAlignment.Center, null, OnDeleteClicked);
            deleteButton.ImageMargin = 2;

            // With LastChildFill set, the text box is added last and fills the width left after
            // the delete button is docked right.
            DockPanel.SetDock(edtValue, Dock.Left);
            DockPanel.SetDock(deleteButton, Dock.Right);

            dockPanel.Children.Add(deleteButton);
            dockPanel.Children.Add(edtValue);

            mPnlItems.Children.Add(dockPanel);

            edtValue.Focus();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: no items while items are
        /// required, then a blank entry, then duplicates. Each failure focuses the offending
        /// control and shows a warning.
        /// </summary>
        public bool ValidateItems(string parameterName, string propertyName, Action tabAction)
        {
            // Return false if items are required and there are none.
            if (RequireItems && CollectionUtil.IsListNullOrEmpty(mStrings))
            {
                // tabAction is invoked before the focus call so the caller can act first, for
                // example by switching to the page that holds this control.
                tabAction?.Invoke();
                mButtonAdd.Focus();
                Dialogs.Warn(Msg.FormatInvariant("EditActionDialog_HasNoPropertyValues_S_ErrorFormat", propertyName), this);
                return false;
            }

            // Return false if *any* entry is blank
            if (!AnEntryMayBeBlank)
            {
                // Reads the live text boxes rather than mStrings, so the focus lands on the first
                // blank row in display order.
                foreach (DockPanel panel in mPnlItems.Children.OfType<DockPanel>())
                {
                    TextBox txt = panel.Children.OfType<TextBox>().FirstOrDefault();
                    if (txt != null && string.IsNullOrWhiteSpace(txt.Text))
                    {
                        tabAction?.Invoke();
                        txt.Focus();
                        Dialogs.Warn(StringUtil.UppercaseFirst(propertyName) + " 'EditActionDialog_PropertyMayNotBeBlank'".Localize(), this);
                        return false;
                    }
                }
            }

            // Return false if any entries are duplicated
            if (!ValidateEntries)
            {
                // The lookup lets the uniqueness check map a duplicated string back to a text box
                // it can focus.
                if (!TextBoxBehaviors.AreAllStringsUnique(mStrings, (s) => FindStringTextBox(s), parameterName, propertyName, tabAction))
                { 
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first row, in display order, whose text equals the string exactly, or null
        /// when none does; for duplicates only the first box is returned.
        /// </summary>
        private TextBox FindStringTextBox(string exactString)
        {
            foreach (DockPanel panel in mPnlItems.Children.OfType<DockPanel>())
            {
                TextBox txt = panel.Children.OfType<TextBox>().FirstOrDefault();
                if (txt != null && txt.Text == exactString)
                {
                    return txt;
                }
            }

            return null;
        }

        private void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            // The handler is detached so that removing the entry does not trigger RebuildRows; the
            // row is removed here by hand instead.
            mStrings.CollectionChanged -= OnStringsCollectionChanged;

            DockPanel panel = (DockPanel)((ImageButton)sender).Parent;
            // The row's position among the DockPanels is its index in the collection. Example:
            // deleting the third row removes entry 2.
            int index = mPnlItems.Children.OfType<DockPanel>().ToList().IndexOf(panel);

            GetItems().RemoveAt(index);
            mPnlItems.Children.Remove(panel);

            mStrings.CollectionChanged += OnStringsCollectionChanged;

            RefreshAddButtonEnabled();
            OnContentsRemoved(EventArgs.Empty);
        }

        /// <summary>
        /// Without a text source an empty string is added; with one, a null or empty result cancels
        /// the add.
        /// </summary>
        private async void OnDialogAdd(object sender, RoutedEventArgs e)
        {
            // The handler stays detached across the await so that adding the string does not
            // rebuild the rows before AddItem appends the row by hand, which would leave two rows
            // for that entry.
            mStrings.CollectionChanged -= OnStringsCollectionChanged;

            string msiStringValue = string.Empty;
            if (GetTextSource() != null)
            {
                msiStringValue = await GetTextSource().Invoke();
                if (string.IsNullOrEmpty(msiStringValue))
                {
                    // The early return must reattach the handler, or later outside changes to the
                    // collection would no longer rebuild the rows.
                    mStrings.CollectionChanged += OnStringsCollectionChanged;
                    return;
                }
            }

            mStrings.Add(msiStringValue);
            AddItem(msiStringValue);

            mStrings.CollectionChanged += OnStringsCollectionChanged;

            RefreshAddButtonEnabled();
            OnContentsRemoved(EventArgs.Empty);
        }

        /// <summary>
        /// Runs on every text change and writes the box's text into the entry at the same position.
        /// </summary>
        private void OnItemValueChanged(object sender, TextChangedEventArgs e)
        {
            // Detached so the write does not rebuild the rows, which would replace the text box
            // the user is typing in.
            mStrings.CollectionChanged -= OnStringsCollectionChanged;

            //
            // Update value in mStrings
            //

            TextBox edtValue = (TextBox)sender;
            DockPanel panel = (DockPanel)edtValue.Parent;

            int index = mPnlItems.Children.OfType<DockPanel>().ToList().IndexOf(panel);


            // Replaces the entry in place, so the collection keeps its count and order.
            mStrings[index] = edtValue.Text;

            mStrings.CollectionChanged += OnStringsCollectionChanged;

            OnItemsChanged(EventArgs.Empty);
        }

        private readonly Grid mGrid;

        private readonly ActionButton mButtonAdd;

        private readonly StackPanel mPnlItems = new StackPanel();

        private StringCollection mStrings = new StringCollection();

        #endregion

        #region Public APIs

        public StringCollection GetItems()
        {
            return mStrings;
        }

        /// <summary>
        /// Moves the change handler from the old collection to the new one and redraws the rows for
        /// the new one, so outside edits to the given collection keep the rows current.
        /// </summary>
        public void SetItems(StringCollection stringCollection)
        {
            if (mStrings != null) { mStrings.CollectionChanged -= OnStringsCollectionChanged; }

            mStrings = stringCollection;
            RebuildRows();

            if (mStrings != null) { mStrings.CollectionChanged += OnStringsCollectionChanged; }

            OnItemsChanged(EventArgs.Empty);
        }

        private void OnStringsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RebuildRows();
        }


        /// <summary>
        /// Checked by ValidateItems; when true, an empty list fails validation.
        /// </summary>
        public bool RequireItems { get; set; } = true;

        public bool ValidateEntries { get; set; } = true;

        public bool AnEntryMayBeBlank { get; set; } = true;

        public int? MaxCount
        {
            get { return mMaxAllowedEntries; }
            set { mMaxAllowedEntries = value; }
        }

        /// <summary>
        /// Only acts when MaxCount is set. Example: MaxCount 3 with 3 entries disables the add
        /// button and 2 entries enables it. Without a limit the button's state is left as it is, so
        /// a SetAddEnabled(false) stays in effect.
        /// </summary>
        private void RefreshAddButtonEnabled()
        {
            if (MaxCount.HasValue)
            {
                mButtonAdd.IsEnabled = mStrings.Count < MaxCount.Value;
            }
        }

        /// <summary>
        /// Reads and writes the label on the add button.
        /// </summary>
        public string InputText
        {
            get
            {
                return mButtonAdd.Text;
            }
            set
            {
                mButtonAdd.Text = value;
            }
        }

        /// <summary>
        /// Makes the rows read-only and disables their buttons and the add button. Rows created
        /// later by RebuildRows or AddItem are editable again.
        /// </summary>
        public void DisableEditing()
        {
            mButtonAdd.IsEnabled = false;

            foreach (var panel in mPnlItems.Children.OfType<DockPanel>())
            {
                var txt = panel.Children.OfType<TextBox>().FirstOrDefault();
                if (txt != null)
                {
                    txt.IsReadOnly = true;
                }

                var btn = panel.Children.OfType<Button>().FirstOrDefault();
                if (btn != null)
                {
                    btn.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Clears the collection and then raises ContentsRemoved; when the collection-change
        /// handler is attached, it redraws the now-empty rows.
        /// </summary>
        public void Clear2()
        {
            GetItems().Clear();
            OnContentsRemoved(EventArgs.Empty);
        }

        public bool HasMultipleItems()
        {
            return mStrings != null && mStrings.Count > 1;
        }

        /// <summary>
        /// Opens a dialog for editing the items.
        /// </summary>
        public bool ShowItemsDialog()
        {
            // The dialog receives the live collection returned by GetItems.
            return DialogService3<string>.Ask(GetItems(), string.Empty, "EditActionDialog_AskToEditPropertyValuesDialogTitle".Localize(), "EditActionDialog_AskToEditPropertyValuesDialogInstructions".Localize(), null, null, Window.GetWindow(this));
        }

        public bool HasItems()
        {
            return !CollectionUtil.IsListNullOrEmpty(mStrings);
        }

        public bool ClipboardHasText()
        {
            return WpfUtil.ClipboardContainsText();
        }

        public bool IsAddEnabled()
        {
            return mButtonAdd.IsEnabled;
        }

        public void SetAddEnabled(bool value)
        {
            mButtonAdd.IsEnabled = value;
        }

        /// <summary>
        /// Items-changed listeners are kept in a private delegate and are raised after a text edit
        /// and after SetItems.
        /// </summary>
        public void AddItemsChangedHandler(EventHandler handler)
        {
            mItemsChanged += handler;
        }

        public void RemoveItemsChangedHandler(EventHandler handler)
        {
            mItemsChanged -= handler;
        }

        public event EventHandler EditDone;

        public event EventHandler ContentsRemoved;

        public event EventHandler ClipboardChanged;

        #region Delegate to get a string to add

        /// <summary>
        /// Null means no source is set; OnDialogAdd then adds an empty entry without asking.
        /// </summary>
        public Func<Task<string>> GetTextSource()
        {
            return mAddRequester;
        }

        public void SetTextSource(Func<Task<string>> textSource)
        {
            mAddRequester = textSource;
        }

        #endregion


        /// <summary>
        /// Raises the items changed notification.
        /// </summary>
        protected void OnItemsChanged(EventArgs e)
        {
            mItemsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers EditDone.
        /// </summary>
        protected void OnEditFinished(EventArgs e)
        {
            EditDone?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers ContentsRemoved.
        /// </summary>
        protected void OnContentsRemoved(EventArgs e)
        {
            ContentsRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Triggers ClipboardChanged.
        /// </summary>
        protected void OnClipboardChangedRaised(EventArgs e)
        {
            ClipboardChanged?.Invoke(this, e);
        }

        private ClipboardMonitor mClipboardMonitor;

        public ClipboardMonitor GetClipboardMonitor()
        {
            return mClipboardMonitor;
        }

        public void SetClipboardMonitor(ClipboardMonitor clipboardMonitor)
        {
            mClipboardMonitor = clipboardMonitor;
        }

        private EventHandler mItemsChanged;

        private Func<Task<string>> mAddRequester;
        /// <summary>
        /// Maximum number of entries. NULL if no constraint
        /// </summary>
        private int? mMaxAllowedEntries = null;

        #endregion

        #region UI logic

        #region Clipboard copy and paste

        /// <summary>
        /// Writes the entries to the clipboard one per line, joined with CRLF; nothing is copied
        /// when there are no entries.
        /// </summary>
        public void CopyItemsToClipboard()
        {
            if (!CollectionUtil.IsListNullOrEmpty(mStrings))
            {
                TextCopier.CopyText(string.Join("\r\n", mStrings));
            }
        }

        /// <summary>
        /// Returns the header text when the first row is a header and the existing items are
        /// replaced, and an empty string in every other case, including a cancelled dialog, empty
        /// clipboard text or an error.
        /// </summary>
        public async Task<string> PasteFromClipboardAsync(DecimalSeparator decimalSeparator)
        {
            string headerText = string.Empty;
            bool firstRowIsData = false;

            try
            {
                // The options dialog can change decimalSeparator, sets whether row 0 is data and
                // whether to replace or append, and supplies the thousands separator.
                bool okay = ImportOptionsDialog.GetUserCsvImportResolvedSeparators(ref decimalSeparator,
                                                                                  out ThousandSeparator thousandSeparator,
                                                                                  ref firstRowIsData,
                                                                                  out bool replaceExisting,
                                                                                  GetClipboardMonitor(),
                                                                                  Window.GetWindow(this));
                if (!okay) { return string.Empty; }

                // Without MaxCount the limit is int.MaxValue, so no cap applies.
                int maxLines = MaxCount.HasValue ? MaxCount.Value : int.MaxValue;

                string rawText = Clipboard.GetText();
                if (string.IsNullOrEmpty(rawText)) { return headerText; }

                Mouse.OverrideCursor = Cursors.Wait;
                BusyIndicator.Show(StringLookup.Get(1634108640), null, null, 500);

                // Parsing runs off the UI thread while the wait cursor and busy indicator are
                // shown.
                Dataset ds = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(rawText, true, new TextSeparator(TextSeparatorType.TextDelimitingCharacter), decimalSeparator, thousandSeparator));

                BusyIndicator.Hide();

                // Because && binds tighter than ||, this rejects an empty dataset or a dataset
                // whose only row is a header.
                if (ds.IsEmpty || ds.Length == 1 && !firstRowIsData)
                {
                    Mouse.OverrideCursor = null;
                    Dialogs.Inform("Invalid Clipboard Format: The clipboard text could not be parsed as a vector.", this);
                }
                else
                {
                    var rawValues = new List<string>();
                    // Reads column 0 and skips row 0 when it holds a header. The header does not
                    // count against maxLines. Example: 5 rows with a header and maxLines 3 reads
                    // rows 1 to 3, which gives 3 values.
                    for (int item = (firstRowIsData ? 0 : 1); item <= Math.Min(ds.Length - 1, maxLines - (firstRowIsData ? 1 : 0)); item++)
                    {
                        var cell = ds.RefCell(0, item);
                        if (!cell.IsEmpty) { rawValues.Add(cell.ToString()); }
                        else { rawValues.Add(string.Empty); }
                    }

                    Mouse.OverrideCursor = null;

                    if (replaceExisting)
                    {
                        if (!firstRowIsData)
                        {
                            // In replace mode, cell (0, 0) becomes the returned header text when
                            // row 0 is not data.
                            var ci = ds.RefCell(0, 0);
                            headerText = !ci.IsEmpty ? ci.ToString() : string.Empty;
                        }

                        var stringCollection = new StringCollection();

                        // Take(maxLines) caps the new list at the limit; the loop above already
                        // keeps rawValues within it.
                        stringCollection.AddRange(rawValues.Take(maxLines));

                        SetItems(stringCollection);
                        RefreshAddButtonEnabled();
                        OnContentsRemoved(EventArgs.Empty);

                        // Shorten, if needed
                        if (ds.Length > maxLines)
                        {
                            Dialogs.Inform(string.Format("The maximum number of values was {0}. The remaining items after the first {0} values will be removed.", maxLines), this);
                        }
                    }
                    else
                    {
                        var list = GetItems().Clone();
                        int i = rawValues.Count;

                        // Do not add more than the max number of values
                        if (list.Count + rawValues.Count > maxLines) { i = maxLines - list.Count; }

                        // i is zero or below when the existing list is already at or above the
                        // limit.
                        if (i <= 0)
                        {
                            Dialogs.Warn(string.Format("The maximum number of values is {0} and that number has been reached.", maxLines), this);
                        }
                        else
                        {
                            for (int item = 0; item <= i - 1; item++)
                            {
                                list.Add(rawValues[item]);
                            }

                            SetItems(list);
                            RefreshAddButtonEnabled();
                            OnContentsRemoved(EventArgs.Empty);

                            // Compares the count added with the number of data rows; a shortfall
                            // explains the cut. In the example above, i = 1 against 3 rows shows
                            // "Added the first one only".
                            if (i != ds.Length - (firstRowIsData ? 0 : 1))
                            {
                                string notAllString = i == 1 ? "Added the first one only" : "Stopped adding more.";
                                Dialogs.Inform(string.Format("A maximum of {0} allowed. {1}", ContractsUtil.QuantityString(maxLines, "value"), notAllString), this);
                            }
                        }
                    }
                }

                return headerText;
            }
            catch (Exception ex)
            {
                // The cursor and busy indicator are reset here as well, so a failed parse does not
                // leave the wait state on screen.
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();

                Dialogs.Warn("An error occurred while pasting from clipboard:\n" + ex.Message, this);

                return string.Empty;
            }
        }

        #endregion Clipboard copy and paste

        #endregion
    }
}

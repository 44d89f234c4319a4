/*
 * Edits a list of value/label pairs shown in a WPF list. Rows can be added one at a time, pasted
 * from tab-separated clipboard text, or supplied through SetItems. The list is whatever SetItems
 * bound as ItemsSource, so GetItems and most members assume SetItems has already run.
 * AllowMultipleSelection switches between radio-button and check-box selection, and the container
 * generator handler syncs those controls with each item's IsSelected once rows exist. UpdateState
 * recomputes visibility and button enablement after every list change and on shell clipboard
 * changes while loaded. ValidateItems runs its checks in a fixed order and stops at the first
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;


namespace App.Views
{
    internal sealed partial class ParameterListEditor : UserControl
    {
        /// <summary>
        /// Style names used to find the per-row controls inside each list container. They are
        /// resolved once through StringLookup.beh and shared by all instances.
        /// </summary>
        private static readonly string RadioButtonSelectStyleName       = StringLookup.beh (-1811331750);
        private static readonly string CheckBoxSelectStyleName          = StringLookup.beh (-1811331762);
        private static readonly string TextBoxStyleName                 = StringLookup.beh (-1811258577);
        private static readonly string LabelTextBoxStyleName            = StringLookup.beh (-1811331688);
        private static readonly string ColumnSizeSourceControlStyleName = StringLookup.beh (-1811331773);

        /// <summary>
        /// Hooks the item container generator so each row's selection controls match the current
        /// mode and the item's IsSelected flag. This is needed because those controls only exist
        /// after the generator has built the containers.
        /// </summary>
        public ParameterListEditor()
        {
            this.InitializeComponent();

            _lstParameters.ItemContainerGenerator.StatusChanged += new EventHandler
            (
                delegate(object sender, EventArgs args)
                {
                    // StatusChanged also fires for other generator states. Only
                    // ContainersGenerated means the per-row controls can be looked up.
                    if (_lstParameters.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        // Walks every item. Rows whose control cannot be found give null and are
                        // skipped by the checks below.
                        foreach (ParameterValueListItem crntItem in _lstParameters.Items)
                        {
                            // get control from current ItemsControl container
                            RadioButton     rbSelect         = WpfUtil.FindItemControl<RadioButton>        (_lstParameters, crntItem, RadioButtonSelectStyleName, true);

                            if (null != rbSelect)
                            {
                                // Radio buttons are visible only in single-selection mode and
                                // check boxes only in multiple mode, so each row shows one kind.
                                WpfUtil.SetVisibility (!AllowMultipleSelection, rbSelect);
                                rbSelect.IsChecked = crntItem.IsSelected;
                            }

                            DatasetCheckBox chkSelect        = WpfUtil.FindItemControl<DatasetCheckBox>    (_lstParameters, crntItem, CheckBoxSelectStyleName       , false);

                            if (null != chkSelect)
                            {
                                WpfUtil.SetVisibility (AllowMultipleSelection, chkSelect);
                                chkSelect.IsChecked = crntItem.IsSelected;
                            }
                        }
                    }
                }
            );
        }

        #region Properties

        /// <summary>
        /// Read when containers are generated, when validating, when adding a row and after
        /// pasting.
        /// </summary>
        public bool AllowMultipleSelection { get; set; }
        /// <summary>
        /// Upper bound on the list length. It is enforced by disabling the add button and by
        /// trimming pasted rows.
        /// </summary>
        public int MaxItems                { get; set; } = 200;

        #endregion

        #region Events

        /// <summary>
        /// Subscribes only while the control is loaded; Unloaded removes the same handler, so the
        /// shell's event holds no reference to an unloaded control.
        /// </summary>
        private void UserControl_Loaded (object sender, RoutedEventArgs e)
        {
            AppShell.krr().ClipboardChanged += new EventHandler (OnClipboardChanged);
        }

        private void UserControl_Unloaded (object sender, RoutedEventArgs e)
        {
            AppShell.krr().ClipboardChanged -= new EventHandler (OnClipboardChanged);
        }

        /// <summary>
        /// Re-evaluating state lets the paste button follow whether the clipboard currently holds
        /// text.
        /// </summary>
        private void OnClipboardChanged (object sender, EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Removes surrounding whitespace from every item's value and label. Null or empty strings
        /// are left unchanged.
        /// </summary>
        public void TrimValues()
        {
            foreach (ParameterValueListItem crntItem in GetItems())
            {
                if (! string.IsNullOrEmpty (crntItem.Value))
                    crntItem.Value = crntItem.Value.Trim();

                if (! string.IsNullOrEmpty (crntItem.Label))
                    crntItem.Label = crntItem.Label.Trim();
            }
        }

        /// <summary>
        /// Returns true only if every enabled check passes, in this order: non-empty list,
        /// selection, no empty value, ValidationHelper.dro on values and then on non-empty labels,
        /// no text used both as a value and a label, no separator inside values or labels, and no
        /// duplicate cells. The first failure invokes onValidationFail (which may be null), points
        /// at the offending input, passes a message to ErrorReporter.jqt and returns false. A null
        /// checkSeparator skips the separator check.
        /// </summary>
        public bool ValidateItems (Action onValidationFail, bool checkIfSelected, TextSeparator checkSeparator, bool checkDuplicates)
        {
            // A null or empty list puts focus on the add button, since there is no row to point
            // at.
            if (CollectionUtil.IsListNullOrEmpty (GetItems()))
            {
                #region Nothing

                {
                    onValidationFail?.Invoke();

                    _btnAddFromClipboard.Focus();

                    ErrorReporter.jqt (Translate (StringLookup.beh (-1811235979)), this);
                    return false;
                }

                #endregion
            }

            // In multiple mode a missing selection fails only when checkIfSelected is set. In
            // single mode one selected item is required regardless of checkIfSelected.
            if (AllowMultipleSelection)
            {
                #region Multiple

                {
                    if (checkIfSelected)
                    {
                        if (CollectionUtil.IsListNullOrEmpty (GetSelectedItems()))
                        {
                            onValidationFail?.Invoke();

                            _btnAddFromClipboard.Focus();

                            ErrorReporter.jqt (Translate (StringLookup.beh (-1811331950)), this);
                            return false;
                        }
                    }
                }

                #endregion
            }
            else
            {
                #region Single

                {
                    if (null == GetFirstSelectedItem())
                    {
                        onValidationFail?.Invoke();

                        _btnAddFromClipboard.Focus();

                        ErrorReporter.jqt (Translate (StringLookup.beh (-1811331934)), this);
                        return false;
                    }
                }

                #endregion
            }

            #region Check "Empty" items

            // This check runs before the ValidationHelper.dro calls and the separator loop, so
            // they can rely on every Value being non-empty.
            foreach (ParameterValueListItem crntItem in GetItems())
            {
                if (string.IsNullOrEmpty (crntItem.Value))
                {
                    onValidationFail?.Invoke();

                    void doValidationFail()
                    {
                        ItemHighlighter.ecl (_lstParameters, crntItem, Translate (TextBoxStyleName));

                        ErrorReporter.jqt (Translate (StringLookup.beh (-1811169372)), this);
                    }

                    doValidationFail();
                    return false;
                }
            }

            #endregion

            // GetTextBoxByItemValue is passed along so the helper can locate the box of a failing
            // value. The next call does the same for non-empty labels with GetTextBoxByItemLabel.
            if (! ValidationHelper.dro (GetItems().Values, GetTextBoxByItemValue, Translate (StringLookup.beh (-1811171179)), StringLookup.beh (-1811195604), onValidationFail))
                return false;

            if (! ValidationHelper.dro (GetItems().NonEmptyLabels, GetTextBoxByItemLabel, Translate (StringLookup.beh (-1811331841)), StringLookup.beh (-1811331860), onValidationFail))
                return false;

            #region Check value and label == 

            {
                // Intersect yields distinct strings that occur as some item's value and some
                // item's label, not necessarily on the same item. For example, values {A, B} and
                // labels {B} yield {B}.
                var labelAndValueEqual = GetItems().Values.Intersect (GetItems().NonEmptyLabels);

                if (! CollectionUtil.IsEnumerableNullOrEmpty (labelAndValueEqual))
                {
                    onValidationFail?.Invoke();

                    // Focus goes to the label box of the first item whose label equals the first
                    // shared string. The count chooses between the singular and plural translated
                    // word in the message.
                    var firstEqual = labelAndValueEqual.First();

                    var textBox = GetTextBoxByItemLabel (firstEqual);
                    textBox?.Focus();

                    ErrorReporter.jqt (string.Format (string.Format (Translate (StringLookup.beh (-1811331872)), 0, 1), labelAndValueEqual.Count() == 1 ? Translate (StringLookup.beh (-1811251720)) : Translate (StringLookup.beh (-1811251772)), StringUtil.FormatStrings (labelAndValueEqual, StringLookup.beh (-1811270567))), this);
                    return false;
                }
            }

            #endregion

            // Each item's value is searched for the separator text before its label. A hit in a
            // value highlights the value box, and a hit in a label highlights the label box. Both
            // messages include the separator type's description in lower case.
            if (null != checkSeparator)
            {
                var separator = checkSeparator.ToString();

                foreach (var crntItem in GetItems())
                {
                    if (crntItem.Value.Contains (separator))
                    {
                        onValidationFail?.Invoke();

                        ItemHighlighter.ecl (_lstParameters, crntItem, Translate (TextBoxStyleName));

                        ErrorReporter.jqt (string.Format (Translate (StringLookup.beh (-1811332009)), EnumUtil.GetEnumDescription (checkSeparator.SeparatorType).ToLower()), this);
                        return false;
                    }
                    else
                    {
                        if (crntItem.Label.Contains (separator))
                        {
                            onValidationFail?.Invoke();

                            ItemHighlighter.ecl (_lstParameters, crntItem, Translate (LabelTextBoxStyleName));

                            ErrorReporter.jqt (string.Format (Translate (StringLookup.beh (-1811331697)), EnumUtil.GetEnumDescription (checkSeparator.SeparatorType).ToLower()), this);
                            return false;
                        }
                    }
                }
            }

            if (checkDuplicates)
            {
                // Groups all cells by equality and keeps one representative of each repeated
                // group, so three equal cells give one entry. The message therefore lists each
                // repeated cell once.
                var duplicatedCellValues = from crntCell in GetItems().GetCells().GroupBy (x => x).Where (x => x.Count() > 1).Select (x => x.First())
                                           select crntCell;

                if (duplicatedCellValues.Any())
                {
                    onValidationFail?.Invoke();

                    // GetFirstItemByCellValue may return null; in that case only the message is
                    // shown.
                    var firstDuplicate = GetItems().GetFirstItemByCellValue (duplicatedCellValues.First());

                    if (null != firstDuplicate)
                        ItemHighlighter.ecl (_lstParameters, firstDuplicate, Translate (TextBoxStyleName));

                    ErrorReporter.jqt (string.Format (string.Format (Translate (StringLookup.beh (-1811331632)), 0, 1), duplicatedCellValues.Count() == 1 ? Translate (StringLookup.beh (-1811331797)) : Translate (StringLookup.beh (-1811331782)), StringUtil.FormatStrings (duplicatedCellValues.Select (on => on.ToString()), StringLookup.beh (-1811270567))), this);
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Utility

        /// <summary>
        /// Casts ItemsSource, so it returns null before SetItems runs and throws
        /// InvalidCastException if another collection type is bound.
        /// </summary>
        public ParameterValueList GetItems()
        {
            return (ParameterValueList)_lstParameters.ItemsSource;
        }

        /// <summary>
        /// Binding a new list also refreshes the hint, the buttons and the list visibility for its
        /// count.
        /// </summary>
        public void SetItems (ParameterValueList list)
        {
            _lstParameters.ItemsSource = list;
            UpdateState();
        }

        public ParameterValueListItem GetFirstSelectedItem()
        {
            // Returns null when nothing is selected. Single-mode validation and scroll-to-selected
            // test for that.
            return GetItems().FirstOrDefault (on => on.IsSelected);
        }

        /// <summary>
        /// Clearing every flag first leaves at most one item selected. A null item leaves nothing
        /// selected.
        /// </summary>
        public void SelectSingleItem (ParameterValueListItem item)
        {
            // single selection
            foreach (var crntItem in GetItems())
                crntItem.IsSelected = false;

            if (null != item)
                item.IsSelected = true;
        }

        public List<ParameterValueListItem> GetSelectedItems()
        {
            return GetItems().Where (on => on.IsSelected).ToList();
        }

        /// <summary>
        /// Membership is decided by ParameterValueListItemComparer instead of default equality.
        /// Items not matched in itemsToSelect are deselected.
        /// </summary>
        public void SetSelectedItems (List<ParameterValueListItem> itemsToSelect)
        {
            var comparer = new ParameterValueListItemComparer();

            foreach (var crntItem in GetItems())
                crntItem.IsSelected = itemsToSelect.Contains (crntItem, comparer);
        }

        #endregion

        /// <summary>
        /// An empty list shows the hint instead of the list. Adding is disabled once the count
        /// reaches MaxItems. Clear and read-only view need at least one item, and the distinct
        /// button needs at least two.
        /// </summary>
        private void UpdateState()
        {
            WpfUtil.SetVisibility     (GetItems().Count == 0            , _lblPasteBoardEmptyHint);
            WpfUtil.SetVisibility     (GetItems().Count > 0             , _lstParameters);

            WpfUtil.EnableControls    (GetItems().Count < MaxItems      , _btnAddFromClipboard);
            WpfUtil.EnableControls    (GetItems().Count > 0             , _btnClear, _btnViewReadOnly);

            // The clipboard is checked at call time, which is why clipboard change notifications
            // call this method.
            WpfUtil.EnableControls    (WpfUtil.ClipboardContainsText (), PasteButton);
                                      
            WpfUtil.EnableControls    (GetItems().Count > 1             , DistinctButton);
        }

        /// <summary>
        /// Returns the value box of the first item whose value equals itemValue. It returns null if
        /// no item matches or the control cannot be found.
        /// </summary>
        private HostBoxControl GetTextBoxByItemValue (string itemValue)
        {
            var item = GetItems().FirstOrDefault (on => on.Value == itemValue);

            if (null != item)
                return WpfUtil.FindItemControl<HostBoxControl> (_lstParameters, item, TextBoxStyleName, false);

            return null;
        }

        /// <summary>
        /// Same lookup as GetTextBoxByItemValue, matched on Label and returning the label box.
        /// </summary>
        private HostBoxControl GetTextBoxByItemLabel (string itemLabel)
        {
            var item = GetItems().FirstOrDefault (on => on.Label == itemLabel);

            if (null != item)
                return WpfUtil.FindItemControl<HostBoxControl> (_lstParameters, item, LabelTextBoxStyleName, false);

            return null;
        }

        /// <summary>
        /// Copies the actual width of column 1 of the first row's grid into SecondColumn, so that
        /// column follows the rows' measured layout. Nothing happens while the list is empty or the
        /// grid cannot be found.
        /// </summary>
        private void ListEditor_SizeChanged (object sender, SizeChangedEventArgs e)
        {
            if (CollectionUtil.IsListNullOrEmpty (GetItems()))
                return;

            // try to calculate "cell padding" size
            var containerGrid = WpfUtil.FindItemControl<Grid> (_lstParameters, 0, ColumnSizeSourceControlStyleName, true);

            if (null != containerGrid)
                SecondColumn.Width = new GridLength (containerGrid.ColumnDefinitions[1].ActualWidth);
        }

        private void ScrollToSelected_Click (object sender, RoutedEventArgs e)
        {
            if (null != GetFirstSelectedItem())
                WpfUtil.ScrollToItem (_lstParameters, GetFirstSelectedItem());
        }

        private void ViewList_Click (object sender, RoutedEventArgs e)
        {
            ItemSelectionDialog<ParameterValueListItem>.fob (GetItems(), StringLookup.beh (-1811199543), null, Translate (StringLookup.beh (-1811262772)), null, null, Window.GetWindow (this));
        }

        /// <summary>
        /// The button's Tag holds its row item. Going through SelectSingleItem clears every other
        /// item's selection.
        /// </summary>
        private void RadioButton_Click (object sender, RoutedEventArgs e)
        {
            var button = (RadioButton) sender;
            SelectSingleItem ((ParameterValueListItem)(button.Tag));
        }

        /// <summary>
        /// In multiple mode only this row's flag changes, copied from the check box state.
        /// </summary>
        private void CheckBox_Click (object sender, RoutedEventArgs e)
        {
            var button = (DatasetCheckBox) sender;
            ((ParameterValueListItem)(button.Tag)).IsSelected = button.IsChecked.Value;
        }

        /// <summary>
        /// Trims the text when focus leaves a value or label box.
        /// </summary>
        private void TextBox_LostFocus (object sender, RoutedEventArgs e)
        {
            var textBox = (HostBoxControl) sender;
            textBox.Text = textBox.Text.Trim();
        }

        private void RemoveItem_Click (object sender, RoutedEventArgs e)
        {
            var hyperlink = (ImageButton) sender;
            var item = (ParameterValueListItem) (hyperlink.Tag);
            RemoveItem (item);
        }

        /// <summary>
        /// UpdateState follows the removal because the count drives the hint, the list visibility
        /// and the buttons.
        /// </summary>
        private void RemoveItem (ParameterValueListItem item)
        {
            GetItems().Remove (item);
            UpdateState();
        }

        private void AddFromBuffer_Click (object sender, RoutedEventArgs e)
        {
            // The new empty item starts selected only in single mode and only when the list is
            // empty, giving single mode a default selection.
            var item = new ParameterValueListItem ((!AllowMultipleSelection && (GetItems().Count == 0)));
            GetItems().Add (item);

            WpfUtil.ScrollToItem (_lstParameters, item);
            // The row is scrolled into view first; then ItemHighlighter.ecl is given the value
            // box's style name.
            ItemHighlighter.ecl (_lstParameters, item, TextBoxStyleName);

            UpdateState();
        }

        private void PasteFromClipboard_Click (object sender, RoutedEventArgs e)
        {
            PasteFromClipboardAsync();
        }

        private void Copy_Click (object sender, RoutedEventArgs e)
        {
            Copy();
        }

        private void Clear_Click (object sender, RoutedEventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Clears only when ErrorReporter.jqu, given the translated prompt, returns true.
        /// </summary>
        private void Clear()
        {
            if (ErrorReporter.jqu (Translate (StringLookup.beh (-1811331726)), this))
            {
                GetItems().Clear();
                UpdateState();
            }
        }

        /// <summary>
        /// Writes one line per item: the value, then a tab and the label when the label is not
        /// blank, with no line break after the last. For example, (A, "x") and (B, "") give "A\tx"
        /// and "B" on two lines. Does nothing for a null or empty list.
        /// </summary>
        private void Copy()
        {
            var items = GetItems();

            if (CollectionUtil.IsListNullOrEmpty (items))
                return;

            var text = new StringBuilder();

            for (int i = 0; i < items.Count; i++)
            {
                text.Append (items[i].Value);

                if (! string.IsNullOrWhiteSpace (items[i].Label))
                {
                    text.Append ('\t');
                    text.Append (items[i].Label);
                }

                if (i < items.Count - 1)
                    text.AppendLine();
            }

            ClipboardService.fbc (text.ToString());
        }

        /// <summary>
        /// Steps are settings dialog, clipboard read, background parse, item building, then replace
        /// or append within MaxItems. It is async void because a click starts it, so the try/catch
        /// below is the only handling of its failures.
        /// </summary>
        private async void PasteFromClipboardAsync()
        {
            // Records whether BusyIndicator.djn ran, so the catch calls BusyIndicator.djo only to
            // match it.
            var busyShown = false;

            try
            {
                var firstRowIsData = true;
                bool replaceItems;
                ThousandSeparator thousandSeparator;
                var decimalSeparator = AppShell.kqv().Preferences.ghg();

                // The dialog may change the decimal separator and firstRowIsData, and it sets the
                // thousand separator and replace mode. A false result returns before anything is
                // read or changed.
                if (! DecimalSeparatorDialog.ShowSettingsDialog (ref decimalSeparator, out thousandSeparator, ref firstRowIsData, out replaceItems, AppShell.krr(), Window.GetWindow (this)))
                    return;

                // The clipboard is read after the dialog closes, so its content at confirmation
                // time is used. Empty text ends the paste silently.
                var clipboardText = Clipboard.GetText();

                if (string.IsNullOrEmpty (clipboardText))
                    return;

                Mouse.OverrideCursor = Cursors.Wait;
                BusyIndicator.djn (Translate (StringLookup.beh (-1811251603)), null, null, 500);
                busyShown = true;

                // Parsing runs on a thread-pool thread with tab as the column separator. The await
                // resumes on the UI thread, where the list is then changed.
                var dataset = await Task.Run (() => ClipboardTextImportDriver.ParseDataset (clipboardText, true, new TextSeparator (TextSeparatorType.Tab), decimalSeparator, thousandSeparator));

                BusyIndicator.djo();
                busyShown = false;

                // A dataset holding only a header row has no data and is reported like an empty
                // one.
                if (dataset.IsEmpty || (dataset.Length == 1 && ! firstRowIsData))
                {
                    Mouse.OverrideCursor = null;
                    ErrorReporter.jqs (Translate (StringLookup.beh (-1811251304)), this);
                    return;
                }

                var pastedItems = new List<ParameterValueListItem>();

                // The header row does not count against MaxItems: with 250 rows, a header and
                // MaxItems 200, rows 1..200 give 200 items.
                for (int row = firstRowIsData ? 0 : 1; row <= Math.Min (dataset.Length - 1, MaxItems - (firstRowIsData ? 1 : 0)); row++)
                {
                    var value = string.Empty;
                    Cell valueCell = dataset.RefCell (0, row);

                    if (! valueCell.IsEmpty)
                        value = valueCell.ToString();

                    var label = string.Empty;

                    if (dataset.Width > 1)
                    {
                        Cell labelCell = dataset.RefCell (1, row);

                        if (! labelCell.IsEmpty)
                            label = labelCell.ToString();
                    }

                    // Column 0 gives the value and column 1, if present, the label. Empty cells
                    // become empty strings and any later columns are ignored. Pasted items start
                    // unselected.
                    pastedItems.Add (new ParameterValueListItem (value, label, false));
                }

                Mouse.OverrideCursor = null;

                // Replace mode discards the current items; Take caps the new list at MaxItems.
                if (replaceItems)
                {
                    GetItems().Clear();
                    GetItems().AddRange (pastedItems.Take (MaxItems));
                    UpdateState();

                    if (dataset.Length > MaxItems)
                        ErrorReporter.jqs (string.Format (Translate (StringLookup.beh (-1811251276)), MaxItems), this);
                }
                else
                {
                    var countToAdd = pastedItems.Count;

                    // Append mode fills only the free space. For example, 190 existing items, 30
                    // pasted and MaxItems 200 give countToAdd 10. A full list gives 0 or less, and
                    // nothing is added.
                    if (GetItems().Count + pastedItems.Count > MaxItems)
                        countToAdd = MaxItems - GetItems().Count;

                    if (countToAdd <= 0)
                    {
                        ErrorReporter.jqt (string.Format (Translate (StringLookup.beh (-1811251402)), MaxItems), this);
                    }
                    else
                    {
                        for (int i = 0; i < countToAdd; i++)
                            GetItems().Add (pastedItems[i]);

                        UpdateState();

                        // Compares the items added with the dataset's data rows. For example, 31
                        // rows with a header give 30 data rows, so adding only 10 produces a
                        // notice with the added count and MaxItems.
                        if (countToAdd != dataset.Length - (firstRowIsData ? 0 : 1))
                        {
                            var verb = countToAdd == 1 ? Translate (StringLookup.beh (-1811253120)) : StringLookup.beh (-1811253107);
                            ErrorReporter.jqs (string.Format (StringLookup.beh (-1811253062), ContractsUtil.QuantityString (countToAdd, StringLookup.beh (-1811195604)), verb, MaxItems), this);
                        }
                    }
                }

                // In single mode, a paste that leaves nothing selected selects the first item, so
                // the one-selection rule in ValidateItems can be met.
                if (! AllowMultipleSelection && null == GetFirstSelectedItem() && GetItems().Count > 0)
                    SelectSingleItem (GetItems()[0]);
            }
            catch (Exception ex)
            {
                // The busy indicator is hidden only if it was shown, but the cursor is always
                // reset. The exception goes to ErrorLogger.kex and its message into the shown
                // text.
                if (busyShown)
                    BusyIndicator.djo();

                Mouse.OverrideCursor = null;
                ErrorLogger.kex (ex, Translate (StringLookup.beh (-1811236014)));
                ErrorReporter.jqt (string.Format (Translate (StringLookup.beh (-1811214997)), ex.Message), this);
            }
        }

        /// <summary>
        /// Resolves key through Localizer.Localize for this control and turns a null result into an
        /// empty string, so callers can format it without null checks.
        /// </summary>
        protected string Translate (string key)
        {
            return Morph.CSContracts.Localization.Localizer.Localize (this, key) ?? string.Empty;
        }
    }
}

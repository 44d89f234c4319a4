/*
 * A WPF user control that edits a ParameterValueList of value/label items shown in valueList, with
 * single selection through radio buttons or multiple selection through check boxes. Every member
 * reads the list through GetItems(), which casts valueList.ItemsSource, so SetItems must be called
 * before anything else touches the items. After each change in item count, UpdateControls
 * refreshes which buttons are enabled and whether the list or the empty message is shown. Items
 * come from the Add button or from the clipboard: CopyItems writes tab-separated lines, and
 * PasteItemsAsync parses tab-separated text in the background, capped at MaxItemCount. Validate
 * runs an ordered series of checks before the owner accepts the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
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
    internal sealed partial class ParameterValueListEditor : UserControl
    {
        /// <summary>
        /// Upper bound on item count: UpdateControls disables the Add button at this count, and
        /// pasting truncates to it.
        /// </summary>
        private int _maxItemCount = 200;
        /// <summary>
        /// Picks radio buttons (false) or check boxes (true). The setter only stores the value; the
        /// controls pick it up the next time item containers are generated.
        /// </summary>
        private bool _allowMultipleSelection;

        public ParameterValueListEditor()
        {
            InitializeComponent();
            // Item controls do not exist until the generator creates containers, so selection
            // visuals are applied from the StatusChanged handler rather than here.
            valueList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        public bool AllowMultipleSelection
        {
            get { return _allowMultipleSelection; }
            set { _allowMultipleSelection = value; }
        }

        public int MaxItemCount
        {
            get { return _maxItemCount; }
            set { _maxItemCount = value; }
        }

        private void OnControlLoaded(object sender, RoutedEventArgs args)
        {
            // Subscribed on load and removed on unload, so the clipboard monitor does not keep
            // referencing a control that is no longer shown.
            AppContext2.GetClipboardMonitor().ClipboardChanged += Instance_ClipboardChanged;
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs args)
        {
            AppContext2.GetClipboardMonitor().ClipboardChanged -= Instance_ClipboardChanged;
        }

        private void Instance_ClipboardChanged(object sender, EventArgs args)
        {
            // The Import button is enabled only while the clipboard holds text, so each clipboard
            // change re-evaluates the buttons.
            UpdateControls();
        }

        /// <summary>
        /// Trims values and labels in place; null or empty strings are left as they are.
        /// </summary>
        public void TrimValuesAndLabels()
        {
            foreach (ParameterValueListItem item in GetItems())
            {
                if (!string.IsNullOrEmpty(item.Value))
                    item.Value = item.Value.Trim();
                if (!string.IsNullOrEmpty(item.Label))
                    item.Label = item.Label.Trim();
            }
        }

        /// <summary>
        /// Runs its checks in a fixed order and stops at the first failure: it calls onError,
        /// focuses the offending control, shows an error and returns false. requireSelection only
        /// matters in multi-selection mode, because single-selection mode always demands a selected
        /// item.
        /// </summary>
        public bool Validate(
            Action onError, bool requireSelection, TextSeparator separator, bool checkDuplicates)
        {
            // An empty list fails first. Focus goes to the Add button because there is no item
            // control to focus.
            if (CollectionUtil.IsListNullOrEmpty(GetItems()))
            {
                if (onError != null)
                    onError();
                addButton.Focus();
                MessageDialogs.ShowError(Localize(StringResources.Get(1620406674)),
                                         this);
                return false;
            }
            if (_allowMultipleSelection)
            {
                if (requireSelection && CollectionUtil.IsListNullOrEmpty(GetSelectedItems()))
                {
                    if (onError != null)
                        onError();
                    addButton.Focus();
                    MessageDialogs.ShowError(
                        Localize(StringResources.Get(1620406711)), this);
                    return false;
                }
            }
            else
            {
                // In single-selection mode, at least one item must have IsSelected set.
                if (GetSelectedItem() == null)
                {
                    if (onError != null)
                        onError();
                    addButton.Focus();
                    MessageDialogs.ShowError(
                        Localize(StringResources.Get(1620406599)), this);
                    return false;
                }
            }
            // Every value must be non-empty. Labels may be blank.
            foreach (ParameterValueListItem item in GetItems())
            {
                if (string.IsNullOrEmpty(item.Value))
                {
                    if (onError != null)
                        onError();
                    ControlFinder.FocusItemControl(valueList, item,
                                                   Localize(StringResources.Get(1620419620)));
                    MessageDialogs.ShowError(Localize(StringResources.Get(1620340916)), this);
                    return false;
                }
            }
            // Each uniqueness check receives a finder so it can focus the duplicated text box.
            // Labels are compared only among non-empty ones, so several items may leave the label
            // blank. Because of ||, the label check runs only after the values pass.
            if (!Confirmations.ValidateUnique(
                                 GetItems().Values, FindValueTextBox, Localize(StringResources.Get(1620341221)),
                    StringResources.Get(1620351258), onError) ||
                !Confirmations.ValidateUnique(
                                  GetItems().NonEmptyLabels, FindLabelTextBox, Localize(StringResources.Get(1620406552)),
                    StringResources.Get(1620406549), onError))
            {
                return false;
            }
            // A value must not equal any non-empty label, even the label of the same item. For
            // example, an item with value "x" and label "x" fails here, and focus goes to the
            // first label box containing "x".
            IEnumerable<string> values = GetItems().Values.Intersect(GetItems().NonEmptyLabels);
            if (!CollectionUtil.IsEnumerableNullOrEmpty(values))
            {
                if (onError != null)
                    onError();
                FindLabelTextBox(values.First())?.Focus();
                // The message chooses singular or plural wording from the number of conflicting
                // strings and lists them joined by a resource separator.
                MessageDialogs.ShowError(
                    string.Format(
                        string.Format(
                            Localize(StringResources.Get(1620406529)),
                            0, 1),
                        values.Count() == 1
                            ? Localize(StringResources.Get(1620424309))
                            : Localize(StringResources.Get(1620424313)),
                        StringUtil.FormatStrings(values, StringResources.Get(1620438368))),
                    this);
                return false;
            }
            // When a separator is given, each item is checked in turn: its value first, then its
            // label, against the separator's string form. The first hit stops validation.
            if (separator != null)
            {
                var searchString = separator.ToString();
                foreach (ParameterValueListItem item in GetItems())
                {
                    if (item.Value.Contains(searchString))
                    {
                        if (onError != null)
                            onError();
                        ControlFinder.FocusItemControl(valueList, item,
                                                       Localize(StringResources.Get(1620419620)));
                        MessageDialogs.ShowError(
                            string.Format(
                                Localize(StringResources.Get(1620407024)),
                                EnumUtil.GetEnumDescription(separator.SeparatorType).ToLower()), this);
                        return false;
                    }
                    if (item.Label.Contains(searchString))
                    {
                        if (onError != null)
                            onError();
                        ControlFinder.FocusItemControl(valueList, item,
                                                       Localize(StringResources.Get(1620406969)));
                        MessageDialogs.ShowError(
                            string.Format(Localize(StringResources.Get(1620406952)),
                                          EnumUtil.GetEnumDescription(separator.SeparatorType).ToLower()), this);
                        return false;
                    }
                }
            }
            // A separate duplicate pass over the items' cells: cells are grouped by their own
            // equality, and one representative is kept from each group with more than one member.
            if (checkDuplicates)
            {
                IEnumerable<Cell> duplicates =
                    GetItems().GetCells().GroupBy(on => on).Where(on => on.Count() > 1).Select(on => on.First());
                if (duplicates.Any())
                {
                    if (onError != null)
                        onError();
                    // If no item matches the duplicate cell, nothing is focused, but the error is
                    // still shown.
                    ParameterValueListItem item = GetItems().GetFirstItemByCellValue(duplicates.First());
                    if (item != null)
                    {
                        ControlFinder.FocusItemControl(valueList, item,
                                                       Localize(StringResources.Get(1620419620)));
                    }
                    MessageDialogs.ShowError(
                        string.Format(
                            string.Format(Localize(StringResources.Get(1620406897)),
                                          0, 1), duplicates.Count() == 1
                                                                                  ? Localize(StringResources.Get(1620407244))
                                                                                  : Localize(StringResources.Get(1620407263)),
                            StringUtil.FormatStrings(duplicates.Select(_ => _.ToString()),
                                                     StringResources.Get(1620438368))),
                        this);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null while no list has been set. Any other ItemsSource type makes the cast
        /// throw.
        /// </summary>
        public ParameterValueList GetItems()
        {
            return (ParameterValueList) valueList.ItemsSource;
        }

        public void SetItems(ParameterValueList items)
        {
            // The editor works on the caller's list object itself. The controls are refreshed
            // because the count may have changed.
            valueList.ItemsSource = items;
            UpdateControls();
        }

        public ParameterValueListItem GetSelectedItem()
        {
            // In multi-selection mode this returns only the first selected item.
            return GetItems().FirstOrDefault(item => item.IsSelected);
        }

        public void SelectItem(ParameterValueListItem item)
        {
            // Clears every selection before setting the new one, which keeps single selection
            // exclusive. Passing null leaves nothing selected.
            foreach (ParameterValueListItem current in GetItems()) current.IsSelected = false;
            if (item != null) item.IsSelected = true;
        }

        public List<ParameterValueListItem> GetSelectedItems()
        {
            return GetItems().Where(_ => _.IsSelected).ToList();
        }

        public void SetSelectedItems(List<ParameterValueListItem> items)
        {
            var comparer = new ParameterValueListItemComparer();
            foreach (ParameterValueListItem item in GetItems())
            {
                // Membership is tested with ParameterValueListItemComparer instead of the items'
                // default equality.
                item.IsSelected = items.Contains(item, comparer);
            }
        }

        private void UpdateControls()
        {
            // Example with MaxItemCount 200: no items shows the empty message and disables Copy,
            // Clear and Sort; one item enables Copy and Clear but not Sort; 200 items disables
            // Add.
            WpfUtil.SetVisibility(GetItems().Count == 0, emptyMessage);
            WpfUtil.SetVisibility((GetItems().Count > 0), valueList);
            WpfUtil.EnableControls((GetItems().Count < MaxItemCount), addButton);
            WpfUtil.EnableControls((GetItems().Count > 0), copyButton, clearButton);
            // Import availability depends only on the clipboard, not on the list.
            WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), importButton);
            WpfUtil.EnableControls((GetItems().Count > 1), sortButton);
        }

        /// <summary>
        /// Finds the value box of the first item whose value equals the given one; used as the
        /// focus callback for value uniqueness. Returns null when there is no such item or control.
        /// </summary>
        private EmailInputBox FindValueTextBox(string value)
        {
            ParameterValueListItem item = GetItems().FirstOrDefault(_ => _.Value == value);
            return item != null
                       ? WpfUtil.FindItemControl<EmailInputBox>(valueList, item,
                                                                StringResources.Get(1620419620), false)
                       : null;
        }

        /// <summary>
        /// Same lookup as FindValueTextBox, but matches labels and returns the label box.
        /// </summary>
        private EmailInputBox FindLabelTextBox(string label)
        {
            ParameterValueListItem item = GetItems().FirstOrDefault(_ => _.Label == label);
            return item != null
                       ? WpfUtil.FindItemControl<EmailInputBox>(valueList, item,
                                                                StringResources.Get(1620406969), false)
                       : null;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs args)
        {
            // Runs on every generation pass. For each item it shows whichever selection control
            // fits the current mode and copies IsSelected into it, so regenerated containers
            // reflect the model.
            if (valueList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (ParameterValueListItem item in valueList.Items)
                {
                    var radioButton = WpfUtil.FindItemControl<RadioButton>(valueList, item,
                                                                           StringResources.Get(1620407295), true);
                    if (radioButton != null)
                    {
                        WpfUtil.SetVisibility(!_allowMultipleSelection, radioButton);
                        radioButton.IsChecked = item.IsSelected;
                    }
                    var checkBox = WpfUtil.FindItemControl<DragCheckBox>(valueList, item,
                                                                         StringResources.Get(1620407275), false);
                    if (checkBox != null)
                    {
                        WpfUtil.SetVisibility(_allowMultipleSelection, checkBox);
                        checkBox.IsChecked = item.IsSelected;
                    }
                }
            }
        }

        private void ValueList_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            if (!CollectionUtil.IsListNullOrEmpty(GetItems()))
            {
                // Copies the actual width of the second column of the first item's grid to the
                // header column, so the header lines up with the rows.
                var grid = WpfUtil.FindItemControl<Grid>(valueList, 0, StringResources.Get(1620407268), true);
                if (grid != null)
                    secondColumn.Width = new GridLength(grid.ColumnDefinitions[1].ActualWidth);
            }
        }

        private void ItemRadioButton_Click(object sender, RoutedEventArgs args)
        {
            // Each radio button carries its item in Tag. SelectItem clears the others.
            var item = (ParameterValueListItem) ((RadioButton) sender).Tag;
            SelectItem(item);
        }

        private void GoToSelectedItem_Click(object sender, RoutedEventArgs args)
        {
            if (GetSelectedItem() != null)
            {
                // Scrolls to the first selected item only; nothing happens when none is selected.
                WpfUtil.ScrollToItem(valueList, GetSelectedItem());
            }
        }

        private void SortButton_Click(object sender, RoutedEventArgs args)
        {
            // Opens the list editor dialog on the same list instance that is bound to valueList.
            ListEditorDialog<ParameterValueListItem>.Show(GetItems(), StringResources.Get(1620347279), null,
                                                          Localize(StringResources.Get(1620413365)), null, null,
                                                          Window.GetWindow(this));
        }

        private void ItemCheckBox_Click(object sender, RoutedEventArgs args)
        {
            // Check boxes set only their own item, so several items can stay selected at once.
            var checkBox = (DragCheckBox) sender;
            ((ParameterValueListItem) checkBox.Tag).IsSelected = checkBox.IsChecked.Value;
        }

        private void LabelTextBox_LostFocus(object sender, RoutedEventArgs args)
        {
            var labelTextBox = (EmailInputBox) sender;
            // Labels are trimmed as focus leaves. Values are trimmed only by TrimValuesAndLabels.
            labelTextBox.Text = labelTextBox.Text.Trim();
        }

        private void DeleteItemButton_Click(object sender, RoutedEventArgs args)
        {
            // The delete button's Tag holds its item. The refresh is needed because removing the
            // last item must show the empty message again.
            var item = (ParameterValueListItem) ((ImageButton) sender).Tag;
            GetItems().Remove(item);
            UpdateControls();
        }

        private void AddItemButton_Click(object sender, RoutedEventArgs args)
        {
            // The new item starts selected only in single-selection mode when the list was empty,
            // so the first item added always becomes the selection. Add does not check
            // MaxItemCount here; it relies on UpdateControls disabling the button.
            var item = new ParameterValueListItem(!_allowMultipleSelection && GetItems().Count == 0);
            GetItems().Add(item);
            WpfUtil.ScrollToItem(valueList, item);
            // Focus goes to the new item's value box so typing can start at once.
            ControlFinder.FocusItemControl(valueList, item, StringResources.Get(1620419620));
            UpdateControls();
        }

        private void _clearButton_Click(object sender, RoutedEventArgs args)
        {
            ClearItems();
        }

        private void _copyButton_Click(object sender, RoutedEventArgs args)
        {
            CopyItems();
        }

        private void _pasteButton_Click(object sender, RoutedEventArgs args)
        {
            // The call is not awaited; PasteItemsAsync catches and reports its own exceptions.
            PasteItemsAsync();
        }

        private void ClearItems()
        {
            // Clearing requires confirmation because it removes every item at once.
            if (MessageDialogs.Confirm(Localize(StringResources.Get(1620407191)), this))
            {
                GetItems().Clear();
                UpdateControls();
            }
        }

        private void CopyItems()
        {
            ParameterValueList items = GetItems();
            if (!CollectionUtil.IsListNullOrEmpty(items))
            {
                var stringBuilder = new StringBuilder();
                // Writes one line per item: the value, then a tab and the label when the label is
                // not blank, with no trailing newline. For example, ("a","A") and ("b","") become
                // "a\tA", a newline, then "b". This is the same tab format that pasting parses.
                for (int i = 0; i <= items.Count - 1; i++)
                {
                    stringBuilder.Append(items[i].Value);
                    if (!string.IsNullOrWhiteSpace(items[i].Label))
                    {
                        stringBuilder.Append('\t');
                        stringBuilder.Append(items[i].Label);
                    }
                    if (i < items.Count - 1) stringBuilder.AppendLine();
                }
                ClipboardHelper.SetText(stringBuilder.ToString());
            }
        }

        /// <summary>
        /// async void so it can be started from a click handler. Every exception is caught here
        /// because nothing awaits it.
        /// </summary>
        private async void PasteItemsAsync()
        {
            try
            {
                // Defaults shown in the separator dialog: header flag true and the decimal
                // separator from preferences. The dialog may change both and also decides between
                // replacing and appending.
                bool ignoreHeader = true;
                DecimalSeparator decimalSeparator = AppContext2.GetApplication().Preferences.GetDecimalSeparator();
                ThousandSeparator thousandSeparator;
                bool replaceExistingParameterValueList;
                if (!SeparatorDialog.TryShowDialog(ref decimalSeparator, out thousandSeparator,
                                                   ref ignoreHeader,
                                                   out replaceExistingParameterValueList,
                                                   AppContext2.GetClipboardMonitor(),
                                                   Window.GetWindow(this)))
                {
                    // Cancelling the dialog leaves the list untouched.
                    return;
                }
                string text = Clipboard.GetText();
                if (!string.IsNullOrEmpty(text))
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    BusyIndicator.Show(Localize(StringResources.Get(1620422886)), null, null, 500);
                    Func<Dataset> func = () => ClipboardTextImportDriver.ParseDataset(text, true, new TextSeparator(TextSeparatorType.Tab),
                                                                                      decimalSeparator, thousandSeparator);
                    // Parsing runs on a worker thread, and execution resumes on the UI thread, so
                    // the list and dialogs below are touched from the UI thread.
                    Dataset dataset = await Task.Run(func);
                    BusyIndicator.Hide();
                    // Nothing is imported when the data is empty, or when it has one row and that
                    // row would be skipped.
                    if (dataset.IsEmpty || (dataset.Length == 1 && !ignoreHeader))
                    {
                        Mouse.OverrideCursor = null;
                        MessageDialogs.ShowInfo(Localize(StringResources.Get(1620422805)), this);
                    }
                    else
                    {
                        var items = new List<ParameterValueListItem>();
                        // Reading starts at row 0 when ignoreHeader is true and at row 1
                        // otherwise, and stops before min(Length, MaxItemCount). For example, 250
                        // rows, a cap of 200 and ignoreHeader false read rows 1 to 199, giving 199
                        // items.
                        for (int rowIndex = ignoreHeader ? 0 : 1;
                            rowIndex <= Math.Min(dataset.Length, MaxItemCount) - 1;
                            rowIndex++)
                        {
                            string value = string.Empty;
                            // Column 0 gives the value and column 1, when present, gives the
                            // label. Empty cells become empty strings, and every new item starts
                            // unselected.
                            Cell cell = dataset.RefCell(0, rowIndex);
                            if (!cell.IsEmpty) value = cell.ToString();
                            string label = string.Empty;
                            if (dataset.Width > 1)
                            {
                                Cell labelCell = dataset.RefCell(1, rowIndex);
                                if (!labelCell.IsEmpty) label = labelCell.ToString();
                            }
                            items.Add(new ParameterValueListItem(value, label, false));
                        }
                        Mouse.OverrideCursor = null;
                        if (replaceExistingParameterValueList)
                        {
                            GetItems().Clear();
                            // Replacing clears the list first. The notice compares the raw row
                            // count, header row included, with the cap.
                            GetItems().AddRange(items.Take(MaxItemCount));
                            UpdateControls();
                            if (dataset.Length > MaxItemCount)
                            {
                                MessageDialogs.ShowInfo(
                                    string.Format(Localize(StringResources.Get(1620422825)),
                                                  MaxItemCount), this);
                            }
                        }
                        else
                        {
                            int maxCount = items.Count;
                            // Appending fills only the remaining room. For example, with 190
                            // existing items, 30 parsed and a cap of 200, maxCount is 10 and the
                            // first 10 are added. A full list gives maxCount of 0 or less, which
                            // shows an error and adds nothing.
                            if (GetItems().Count + items.Count > MaxItemCount) maxCount = MaxItemCount - GetItems().Count;
                            if (maxCount <= 0)
                            {
                                MessageDialogs.ShowError(string.Format(Localize(StringResources.Get(1620422703)),
                                                                       MaxItemCount), this);
                            }
                            else
                            {
                                for (int i = 0; i <= maxCount - 1; i++) GetItems().Add(items[i]);
                                UpdateControls();
                                // Reports a partial paste when fewer items were added than there
                                // were data rows; in the example above, 10 differs from 30.
                                if (maxCount != dataset.Length - (ignoreHeader ? 0 : 1))
                                {
                                    string item = maxCount == 1
                                                      ? Localize(StringResources.Get(1620423101))
                                                      : StringResources.Get(1620423046);
                                    MessageDialogs.ShowInfo(
                                        string.Format(StringResources.Get(1620423083),
                                                      ContractsUtil.QuantityString(maxCount, StringResources.Get(1620351258)), item,
                                                      MaxItemCount), this);
                                }
                            }
                        }
                        // After a paste in single-selection mode, the first item is selected if
                        // nothing is, so Validate's selection check can pass.
                        if (!AllowMultipleSelection && GetSelectedItem() == null && GetItems().Count > 0)
                        {
                            SelectItem(GetItems()[0]);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Undoes the busy indicator and wait cursor before reporting, so the UI does not
                // stay locked after a failure.
                BusyIndicator.Hide();
                Mouse.OverrideCursor = null;
                ErrorLogger.LogError(exception, Localize(StringResources.Get(1620406775)));
                MessageDialogs.ShowError(string.Format(Localize(StringResources.Get(1620365021)), exception.Message), this);
            }
        }

        private string Localize(string text)
        {
            // A null result from the localizer becomes an empty string, so callers never format or
            // show null.
            return Localizer.Localize(this, text) ?? string.Empty;
        }
    }
}

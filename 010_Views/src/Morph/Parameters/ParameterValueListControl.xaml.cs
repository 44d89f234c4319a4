/*
 * A WPF user control for editing a list of value and label items shown in ctlValues, with single
 * selection through radio buttons or multiple selection through check boxes, depending on
 * AllowMultiSelect. The add, remove, clear, paste and reorder handlers change the Values
 * collection and then call SetAvailabilityOfControls, which recomputes which controls are visible
 * and enabled. Paste availability is also refreshed whenever the shared clipboard monitor reports
 * a change while the control is loaded. Validate runs its checks in a fixed order and stops at the
 * first failure, focusing the offending text box and showing an error. Values must be assigned
 * before most members are used, because they all read the collection bound to ctlValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.Util;
using Morph.Engine;
using System.Windows.Input;
using Morph.Wpf.Common.Services;
using Morph.Controls;
using Views;


namespace Morph.Parameters
{
    internal partial class ParameterValueListControl : UserControl
    {
        /// <summary>
        /// Besides building the XAML tree, this subscribes to container generation so that each
        /// row's radio button and check box can be synced once the rows exist.
        /// </summary>
        public ParameterValueListControl()
        {
            InitializeComponent();
            // Row controls only exist after the generator reports ContainersGenerated, so
            // selection cannot be pushed into them any earlier.
            ctlValues.ItemContainerGenerator.StatusChanged += ctlValues_ItemContainerGenerator_StatusChanged;
        }

        #region Properties

        /// <summary>
        /// Cap on the number of items. Add is disabled once Count reaches it, and pasted rows are
        /// cut to fit it. The default is 200.
        /// </summary>
        public int MaxValues { set; get; } = 200;

        /// <summary>
        /// Chooses between single selection (radio buttons) and multiple selection (check boxes).
        /// Validate, btnAdd_Click, PasteValues and the container setup read it.
        /// </summary>
        public bool AllowMultiSelect { set; get; }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // The monitor is a shared instance, so the handler is attached on Loaded and detached
            // on Unloaded. Otherwise the monitor's delegate would keep this control referenced
            // after it leaves the visual tree.
            ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;
        }

        private void clipboardMonitor_ClipboardChanged(object? sender, EventArgs e)
        {
            // Paste is enabled only while the clipboard holds text, so a clipboard change is the
            // signal to recompute it.
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Trims white space from all values and labels.
        /// </summary>
        public void TrimAll()
        {
            // Edits each item in place. Null or empty values and labels are left as they are
            // rather than replaced.
            foreach (var item in Values)
            {
                if (!string.IsNullOrEmpty(item.Value))
                {
                    item.Value = item.Value.Trim();
                }
                if (!string.IsNullOrEmpty(item.Label))
                {
                    item.Label = item.Label.Trim();
                }
            }
        }

        /// <summary>
        /// Validates the values.
        /// </summary>
        /// <param name="beforeMessageCallback">An action to do before the message (e.g. select an item) is displayed to the user.</param>
        /// <param name="isRequired">Indicates if each value is required to have a value and label.</param>
        /// <param name="separator">An optional separator object that indicates if it is OK to have a separator inside a value or label.</param>
        /// <param name="treatNumbersAlwaysAsNumber">Indicates to treat number strings always as number</param>
        /// <returns>True if valid, false if not.</returns>
        public bool Validate(Action? beforeMessageCallback = null, bool isRequired = false, TextSeparator? separator = null, bool treatNumbersAlwaysAsNumber = false)
        {
            #region Check there are values
            // An empty list fails before any selection check, and focus goes to the Add button
            // because no row exists to focus.
            if (Values.IsListNullOrEmpty())
            {
                if (beforeMessageCallback != null)
                {
                    beforeMessageCallback();
                }
                btnAdd.Focus();
                MessageDialogs.ShowError(Localizer.Localize("Please enter one or more values first."), this);
                return false;
            }
            #endregion

            #region Check that there is a selected value when either multi select or single select and is required
            // In multi-select mode a selection is demanded only when isRequired is true. In
            // single-select mode a selected value is always required, whatever isRequired says.
            if (AllowMultiSelect)
            {
                if (isRequired && SelectedValues.IsListNullOrEmpty())
                {
                    if (beforeMessageCallback != null)
                    {
                        beforeMessageCallback();
                    }
                    btnAdd.Focus();
                    MessageDialogs.ShowError(Localizer.Localize("Please select at least one value."), this);
                    return false;
                }
            }
            else
            {
                if (SelectedValue == null)
                {
                    if (beforeMessageCallback != null)
                    {
                        beforeMessageCallback();
                    }
                    btnAdd.Focus();
                    MessageDialogs.ShowError(Localizer.Localize("Please select a value."), this);
                    return false;
                }
            }
            #endregion

            #region Check no empty values
            // Only null or empty values fail here. Labels may be empty.
            foreach (var item in Values)
            {
                if (string.IsNullOrEmpty(item.Value))
                {
                    if (beforeMessageCallback != null)
                    {
                        beforeMessageCallback();
                    }
                    WpfHelpers.SetFocusOnTextBoxOfItemByName(ctlValues, item, nameof(ParameterValueListItem.Value));
                    MessageDialogs.ShowError(Localizer.Localize("Please enter a value."), this);
                    return false;
                }
            }
            #endregion

            #region Check not duplicate
            // ValidateUnique receives the value strings plus a lookup that turns a duplicate
            // string back into the text box of the first item carrying it, so the user can be sent
            // to that row.
            if (!ValidationHelper.ValidateUnique(Values.Values, p => FindValueTextBox(p), Localizer.Localize("The value is already in the list."), "Please remove or edit one of them.", beforeMessageCallback))
            {
                return false;
            }
            #endregion

            #region Check not duplicate label
            // Only non-empty labels take part, so any number of items may leave their label blank
            // without counting as duplicates.
            if (!ValidationHelper.ValidateUnique(Values.NonEmptyLabels, p => FindLabelTextBox(p), Localizer.Localize("The label is already in the list."), "Please remove or edit one of them.", beforeMessageCallback))
            {
                return false;
            }
            #endregion

            #region Check no label is found in values and vice versa

            // Catches a string that is a value in one item and a label in another, or in the same
            // item. For example, item A with value "x" and item B with label "x" yields {"x"}, and
            // focus goes to B's label box.
            var labelValueDuplicates = Values.Values.Intersect(Values.NonEmptyLabels);
            if (!labelValueDuplicates.IsEnumerableNullOrEmpty())
            {
                if (beforeMessageCallback != null)
                {
                    beforeMessageCallback();
                }
                FindLabelTextBox(labelValueDuplicates.First())?.Focus();
                MessageDialogs.ShowError(
                    string.Format(Localizer.Localize("The items {0} where found both in @Value and @Label columns. To change this please either remove the items from @Label or move the values in the @Value columns to the @Label column."),
                        labelValueDuplicates.Count() == 1 ? Localizer.Localize("value") : Localizer.Localize("values"),
                        labelValueDuplicates.FormatStrings()),
                    this);
                return false;
            }

            #endregion

            #region Check without any separator

            // Runs only when a separator is passed. Within each item the value is checked before
            // the label, and the first hit ends validation.
            if (separator is not null)
            {
                var separatorString = separator.ToString();
                foreach (var item in Values)
                {
                    if (item.Value.Contains(separatorString))
                    {
                        if (beforeMessageCallback != null)
                        {
                            beforeMessageCallback();
                        }
                        WpfHelpers.SetFocusOnTextBoxOfItemByName(ctlValues, item, nameof(ParameterValueListItem.Value));
                        MessageDialogs.ShowError(
                            string.Format(Localizer.Localize("The value contains a {0}. Please remove it."),
                                separator.SeparatorType.GetEnumDescription().ToLower()),
                            this);
                        return false;
                    }
                    if (item.Label.Contains(separatorString))
                    {
                        if (beforeMessageCallback != null)
                        {
                            beforeMessageCallback();
                        }
                        WpfHelpers.SetFocusOnTextBoxOfItemByName(ctlValues, item, nameof(ParameterValueListItem.Label));
                        MessageDialogs.ShowError(                            
                            string.Format(Localizer.Localize("The label contains a {0}. Please remove it."),
                                separator.SeparatorType.GetEnumDescription().ToLower()), this);
                        return false;
                    }
                }
            }

            #endregion

            // Groups the cell forms of the values by equality and keeps one representative of each
            // group that has more than one member. This catches entries that differ as text but
            // are equal as cells; the error text gives 1 and 01 as such a pair.
            if (treatNumbersAlwaysAsNumber)
            {
                var valuesAreNotUnique = Values.GetCells().GroupBy(b => b).Where(b => b.Count() > 1).Select(b => b.First());
                if (valuesAreNotUnique.Any())
                {
                    if (beforeMessageCallback != null)
                    {
                        beforeMessageCallback();
                    }
                    // The first colliding cell is mapped back to an item so its value box can be
                    // focused. If no item is found, only the message is shown.
                    var item = Values.GetItemByCellValue(valuesAreNotUnique.First());
                    if (item != null)
                    {
                        WpfHelpers.SetFocusOnTextBoxOfItemByName(ctlValues, item, nameof(ParameterValueListItem.Value));
                    }
                    MessageDialogs.ShowError(
                        string.Format(Localizer.Localize("The {0} {1} not unique. With the setting 'Treat numbers as values and numbers' numbers must be unique, e.g. 1 and 01 are considered the same number."),
                            valuesAreNotUnique.Count() == 1 ? Localizer.Localize("value") : Localizer.Localize("values"),
                            valuesAreNotUnique.Select(b => b.ToString()).FormatStrings()),
                        this);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        public ParameterValueList Values
        {
            get
            {
                // Returns null until a list is assigned, and the other members then fail when they
                // enumerate it.
                return (ParameterValueList)ctlValues.ItemsSource;
            }
            set
            {
                ctlValues.ItemsSource = value;
                // Assigning a new list refreshes the empty-state text and button enablement
                // immediately.
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Gets or sets the selected value.
        /// </summary>
        public ParameterValueListItem? SelectedValue
        {
            get
            {
                // Returns the first selected item. In multi-select mode further selected items are
                // ignored here.
                return Values.FirstOrDefault(b => b.IsSelected);
            }
            set
            {
                // Clearing every flag first leaves at most one item selected afterwards. Assigning
                // null just clears the selection.
                foreach (var item in Values)
                {
                    item.IsSelected = false;
                }
                if (value != null)
                {
                    value.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected values.
        /// </summary>
        public List<ParameterValueListItem> SelectedValues
        {
            get
            {
                // Builds a new list on each read, so changing the result does not alter the
                // selection.
                return Values.Where(b => b.IsSelected).ToList();
            }
            set
            {
                // Membership is decided by the comparer, not by reference, so items from another
                // list can select their matching items here.
                var comparer = new ParameterValueListItemComparer();
                foreach (var item in Values)
                {
                    item.IsSelected = value.Contains(item, comparer);
                }
            }
        }

        #endregion

        #region Private methods

        private void SetAvailabilityOfControls()
        {
            // The no-values text and the list swap visibility on emptiness. Add stays enabled only
            // below MaxValues, copy and clear need at least one item, and reorder needs at least
            // two.
            WpfUtil.SetVisibility(Values.Count == 0, tbNoValues);
            WpfUtil.SetVisibility(Values.Count > 0, ctlValues);
            WpfUtil.EnableControls(Values.Count < MaxValues, btnAdd);
            WpfUtil.EnableControls(Values.Count > 0, btnCopy, btnClear);
            WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), btnPaste);
            WpfUtil.EnableControls(Values.Count > 1, btnReorder);
        }

        /// <summary>
        /// Finds value text box.
        /// </summary>
        /// <param name="value">The value.</param>
        private ActionTextBox? FindValueTextBox(string value)
        {
            // When several items share the value, the text box of the first one is returned.
            var item = Values.FirstOrDefault(b => b.Value == value);
            if (item != null)
            {
                return WpfUtil.FindItemControl<ActionTextBox>(ctlValues, item, nameof(ParameterValueListItem.Value), false); // using the string as the search criteria does not work, so we need to find the appropriate item instead.
            }
            return null;
        }

        /// <summary>
        /// Finds label text box.
        /// </summary>
        /// <param name="label">The label.</param>
        private ActionTextBox? FindLabelTextBox(string label)
        {
            // When several items share the label, the text box of the first one is returned.
            var item = Values.FirstOrDefault(b => b.Label == label);
            if (item != null)
            {
                return WpfUtil.FindItemControl<ActionTextBox>(ctlValues, item, nameof(ParameterValueListItem.Label), false); // using the string as the search criteria does not work, so we need to find the appropriate item instead.
            }
            return null;
        }

        #endregion

        #region Event handlers

        private void ctlValues_ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
        {
            // Other generator states are ignored, because container lookups are only meaningful
            // once generation has finished.
            if (ctlValues.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in ctlValues.Items)
                {
                    var paramValueListItem = ((ParameterValueListItem)item);

                    var rb = WpfUtil.FindItemControl<RadioButton>(ctlValues, paramValueListItem, nameof(RadioButton), true);
                    if (rb != null)
                    {
                        // Only one of the two selection controls is shown per row, and each one is
                        // loaded from the item's IsSelected flag.
                        WpfUtil.SetVisibility(!AllowMultiSelect, rb);
                        rb.IsChecked = paramValueListItem.IsSelected;
                    }

                    var chk = WpfUtil.FindItemControl<CheckBox>(ctlValues, paramValueListItem, nameof(CheckBox), false);
                    if (chk != null)
                    {
                        WpfUtil.SetVisibility(AllowMultiSelect, chk);
                        chk.IsChecked = paramValueListItem.IsSelected;
                    }
                }
            }
        }

        private void ctlValues_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the header column colValue as wide as column 1 of the first row's grid, so the
            // header lines up with the row text boxes. Nothing happens while the list is empty or
            // before that grid exists.
            if (!Values.IsListNullOrEmpty())
            {
                //Set the size of the first column to same size as the first item control, which must be a grid control.
                var itemControl = WpfUtil.FindItemControl<Grid>(ctlValues, 0, nameof(Grid), true);
                if (itemControl != null)
                {
                    colValue.Width = new GridLength(itemControl.ColumnDefinitions[1].ActualWidth);
                }
            }
        }

        private void lnkDef_Click(object sender, RoutedEventArgs e)
        {
            // Brings the selected item into view. When nothing is selected the click does nothing.
            if (SelectedValue != null)
            {
                WpfUtil.ScrollToItem(ctlValues, SelectedValue);
            }
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            // The dialog reorders the Values collection that is passed to it.
            ListReorderDialog<ParameterValueListItem>.ShowReorderDialog(Values, nameof(Values), null, Localizer.Localize("Move up/down the selected value to re-order the list of values."), null, null, Window.GetWindow(this));
        }

        private void rbDef_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag holds its row item. Going through SelectedValue clears every
            // other item's flag, which keeps single selection exclusive.
            var item = (ParameterValueListItem)((RadioButton)sender).Tag;
            SelectedValue = item;
        }

        private void chkDef_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            ((ParameterValueListItem)cb.Tag).IsSelected = cb.IsChecked!.Value;
        }

        private void txtValueOrLabel_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trim the values after validation so we can use it for duplicate check
            var textbox = (ActionTextBox)sender;
            // Trimming on focus loss means a value typed as " a " is stored as "a" before the
            // duplicate checks in Validate compare it.
            textbox.Text = textbox.Text.Trim();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var paramaterValueListItem = (ParameterValueListItem)((ImageButton)sender).Tag;
            // The row item comes from the button's Tag. Removing the selected item in
            // single-select mode leaves nothing selected, and Validate then reports that.
            Values.Remove(paramaterValueListItem);
            SetAvailabilityOfControls();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // In single-select mode, the first item added to an empty list is selected
            // automatically. Later items start unselected, and in multi-select mode no new item is
            // selected.
            var item = new ParameterValueListItem(isSelected: !AllowMultiSelect && !Values.Any());
            Values.Add(item);
            WpfUtil.ScrollToItem(ctlValues, item);
            // Focus goes to the new row's value box so the user can type at once. Scrolling first
            // brings the row into view.
            WpfHelpers.SetFocusOnTextBoxOfItemByName(ctlValues, item, nameof(ParameterValueListItem.Value));
            SetAvailabilityOfControls();
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            PasteValues();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            CopyValues();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearValues();
        }

        /// <summary>
        /// Clears the values.
        /// </summary>
        private void ClearValues()
        {
            // The list is cleared only if the user confirms.
            if (MessageDialogs.ConfirmYesNo(Localizer.Localize("Are you sure you want to clear the list of items?"), this))
            {
                Values.Clear();
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Copies the values to the clipboard.
        /// </summary>
        private void CopyValues()
        {
            var values = Values;
            if (!values.IsListNullOrEmpty())
            {
                var sb = new System.Text.StringBuilder();
                // Writes one line per item: the value, then a tab and the label if the label is
                // not blank. No newline follows the last line. For example, items (a, A) and (b,
                // empty) give "a", tab, "A", newline, "b". That is the tab-separated layout
                // PasteValues reads.
                for (int i = 0; i <= values.Count - 1; i++)
                {
                    sb.Append(values[i].Value);
                    if (!string.IsNullOrWhiteSpace(values[i].Label))
                    {
                        sb.Append('\t');
                        sb.Append(values[i].Label);
                    }
                    if (i < values.Count - 1)
                    {
                        sb.AppendLine();
                    }
                }
                ClipboardHelper.Copy(sb.ToString(), this);
            }
        }

        /// <summary>
        /// Pastes text into the list.
        /// </summary>
        private async void PasteValues()
        {
            // Records whether the blocking dialog is open, so the catch block closes it only when
            // it was shown. Because the method is async void, every failure must be handled inside
            // it.
            var blockingDialogOpen = false;
            try
            {
                // The paste dialog starts from the preferred decimal separator and may change it.
                // It also sets the thousand separator, whether the first row is kept (show1), and
                // whether existing items are replaced (keep).
                var decimalSeparator = Global.Configuration.Preferences.GetDecimalSeparator();
                var show1 = true;
                if (PasteListDialog.ShowPasteListDialog(ref decimalSeparator, out var thousandSeparator, ref show1, out var keep, true, Window.GetWindow(this)))
                {
                    #region Get and validate the clipboard text

                    // The clipboard is read here on the UI thread. Only parsing is moved to the
                    // background task.
                    var clipboardText = Clipboard.GetText();
                    if (!string.IsNullOrEmpty(clipboardText))
                    {
                        Mouse.OverrideCursor = Cursors.Wait;                        
                        DialogLauncher.ShowBlockingDialog(Localizer.Localize("Import text from clipboard..."), null, null, 200);
                        blockingDialogOpen = true;

                        // Parsing runs off the UI thread while the blocking dialog is shown. A
                        // feature flag picks the parser, and both parse tab-separated text without
                        // a header row.
                        var dataset = await Task.Run(() =>
                        {
                            if (Morph.Engine.FeatureFlags.UseLegacyCsvParser)
                            {
                                return ClipboardTextImportDriver.ParseDataset(clipboardText, noColumnHeaders: true, textSeparator: new TextSeparator(TextSeparatorType.Tab), decimalSeparator: decimalSeparator, thousandSeparator: thousandSeparator);
                            }
                            return NewClipboardTextImportDriver.ParseDataset(clipboardText, noColumnHeaders: true, textSeparator: new TextSeparator(TextSeparatorType.Tab), decimalSeparator: decimalSeparator, thousandSeparator: thousandSeparator);
                        });

                        // The blocking dialog is closed here on the success path. If parsing
                        // throws, the catch resets the cursor and closes the dialog.
                        DialogLauncher.OnDialogClosed();
                        blockingDialogOpen = false;

                        // There is nothing to import when the dataset is empty, or when it has a
                        // single row and that row is skipped.
                        if (dataset.IsEmpty || (dataset.Length == 1 && !(show1)))
                        {
                            Mouse.OverrideCursor = null;
                            MessageDialogs.ShowInformation(Localizer.Localize("The text in the clipboard was either empty or had no value."), this);
                        }
                        else
                        {
                            var listValues = new List<ParameterValueListItem>();
                            // Row 0 is skipped when the first row is not kept as a value (show1
                            // false), and at most MaxValues values are read. For example, with 250
                            // rows and MaxValues 200, rows 0 to 199 are read, or rows 1 to 200
                            // when the first row is skipped.
                            for (int i = (!show1) ? 1 : 0; i <= Math.Min(dataset.Length - 1, MaxValues - (show1 ? 1 : 0)); i++)
                            {
                                var value = string.Empty;
                                // Column 0 gives the value and column 1, when present, the label.
                                // Further columns are ignored, and empty cells become empty
                                // strings.
                                var valueAsCell = dataset.RefCell(0, i);
                                if (!valueAsCell.IsEmpty)
                                {
                                    value = valueAsCell.ToString();
                                }
                                var label = string.Empty;
                                if (dataset.Width > 1)
                                {
                                    var labelAsCell = dataset.RefCell(1, i);
                                    if (!labelAsCell.IsEmpty)
                                    {
                                        label = labelAsCell.ToString();
                                    }
                                }
                                // Pasted items start unselected. A selection, if needed, is
                                // applied after all items are added.
                                listValues.Add(new ParameterValueListItem(value, label, false));
                            }
                            Mouse.OverrideCursor = null;

                            // Check conditions
                            if (keep)
                            {
                                // Keep mode replaces the whole list with the parsed items.
                                Values.Clear();
                                Values.AddRange(listValues.Take(MaxValues));
                                SetAvailabilityOfControls();
                                // The notice compares the raw row count with MaxValues, counting a
                                // skipped first row as well.
                                if (dataset.Length > MaxValues)
                                {
                                    MessageDialogs.ShowInformation(string.Format(Localizer.Localize("The text in the clipboard had too many values. The %FIRST-MAX% first will be inserted. Use text files instead."), MaxValues), this);
                                }
                            }
                            else
                            {
                                // Append mode adds only as many items as there is room for. For
                                // example, with 190 items, 25 parsed and MaxValues 200, the room
                                // is 200 − 190 = 10 and the first 10 parsed items are appended. A
                                // full list gives 0 and an error.
                                var numberOfValuesOfRoom = listValues.Count;
                                if (Values.Count + listValues.Count > MaxValues)
                                {
                                    // Adding the value will make us pass the max limit
                                    numberOfValuesOfRoom = MaxValues - Values.Count;
                                }
                                if (numberOfValuesOfRoom <= 0)
                                {
                                    MessageDialogs.ShowError(string.Format(Localizer.Localize("This list already has %MAX% values, so no more values can be inserted."), MaxValues), this);
                                }
                                else
                                {
                                    for (int i = 0; i <= numberOfValuesOfRoom - 1; i++)
                                    {
                                        Values.Add(listValues[i]);
                                    }
                                    SetAvailabilityOfControls();
                                    // The notice appears when fewer items were appended than data
                                    // rows were available, excluding a skipped first row.
                                    if (numberOfValuesOfRoom != dataset.Length - ((!show1) ? 1 : 0))
                                    {
                                        var itemOrItems = (numberOfValuesOfRoom == 1 ? Localizer.Localize("item") : Localizer.Localize("items"));
                                        MessageDialogs.ShowInformation($"The text in the clipboard is %{ContractsUtil.QuantityString(numberOfValuesOfRoom, "VALUE")} too many, so only the first {itemOrItems} of the {MaxValues} available values are inserted in the list.", this);
                                    }
                                }
                            }

                            // If there are more than one value, none selected, and only single-choice is allowed, then select the first value automatically.
                            if (!AllowMultiSelect && SelectedValue == null && Values.Count > 0)
                            {
                                SelectedValue = Values[0];
                            }
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The wait cursor is reset on every failure, and the blocking dialog is closed
                // only if it is still open, so a failure after the success-path close does not
                // close it twice. The error is logged and shown, and the list is left as it was at
                // the point of failure.
                Mouse.OverrideCursor = null;
                if (blockingDialogOpen)
                {
                    DialogLauncher.OnDialogClosed();
                }
                Loggers.Ui.Error(ex, Localizer.Localize("An error occurred while parsing the values in the clipboard."));
                MessageDialogs.ShowError(string.Format(Localizer.Localize("An error occurred while parsing the values in the clipboard, the values can therefore not be used as values.\n\nThis is the technical error message:'%ERROR%'"), ex.Message), this);
            }
        }

        #endregion
    }
}

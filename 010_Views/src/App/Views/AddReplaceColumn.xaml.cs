/*
 * Edits an AddReplaceColumn action, where the target is either a new column name typed into a text
 * box or an existing column chosen from a picker. Bind stores the action and dataset and calls
 * Refresh, which copies the action's state into the controls. Afterwards CollectChanges logs the
 * differences, ApplyTo writes the controls back, and Validate checks only the active mode.
 * ColumnName reads and writes whichever control the radio state selects. Radio switches raise
 * Changed, and each edit to the name raises the separate name-changed handlers.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using System;
using System.Windows.Controls;
using System.Windows;

namespace App.Views
{
    internal sealed partial class AddReplaceColumnEditor : UserControl
    {
        private AddReplaceColumn action;
        private MetaDataset dataset;
        /// <summary>
        /// Kept as a plain delegate field and exposed through AddNameChangedHandler and
        /// RemoveNameChangedHandler rather than as an event.
        /// </summary>
        private StringEventHandler nameChanged;
        public event EventHandler Changed;

        public AddReplaceColumnEditor()
        {
            InitializeComponent();
        }

        public void Bind(AddReplaceColumn action, MetaDataset dataset)
        {
            this.action = action;
            this.dataset = dataset;
            Refresh();
        }

        public void Refresh()
        {
            // SetMode must run before ColumnName is assigned below, because the ColumnName setter
            // writes to whichever control the radio state currently selects.
            SetMode(action.IsNewColumn);
            var isCalculated = MetaDataset.IsCalculated(dataset);
            // When the dataset is not calculated, the name box is read-only and both radios are
            // disabled, so the user cannot change the mode.
            newColumnBox.IsReadOnly = !isCalculated;
            newColumnRadio.IsEnabled = isCalculated;
            existingColumnRadio.IsEnabled = isCalculated;
            existingColumnPicker.Init(ControlHelpers.GetColumns(dataset, action.ColumnName), action.ColumnName, false);
            ColumnName = action.ColumnName;
        }

        public void CollectChanges(ChangeLog changeLog)
        {
            // Compares the current controls with the action and logs old and new values only when
            // they differ. Call this before ApplyTo, because after ApplyTo the two sides match and
            // nothing would be logged.
            if (IsNewColumnSelected() != action.IsNewColumn)
            {
                changeLog.LogChange(action, "l35.isNewColumn", action.IsNewColumn, IsNewColumnSelected());
            }
            if (ColumnName != action.ColumnName)
            {
                changeLog.LogChange(action, "l35.columnName", action.ColumnName, ColumnName);
            }
        }

        public void ApplyTo()
        {
            action.IsNewColumn = IsNewColumnSelected();
            action.ColumnName = ColumnName;
        }

        public bool Validate(string fileType)
        {
            // In new-column mode the three checks run in order and stop at the first failure: the
            // name must be non-empty, must pass the C-parameter check, and must be unique in the
            // dataset for this file type. In existing-column mode, a value must be selected in the
            // picker.
            if (IsNewColumnSelected())
            {
                if (!newColumnBox.ValidateNotEmpty(Localize("mb.driver.columnName"), false, null))
                {
                    return false;
                }
                if (!TextBoxBehaviors.ValidateTextboxForCParameter(newColumnBox, Localize("mb.driver.columnName")))
                {
                    return false;
                }
                if (!TextBoxBehaviors.ValidateTextboxForUniqueColumnName(newColumnBox, dataset, ColumnName, fileType))
                {
                    return false;
                }
            }
            else if (!existingColumnPicker.ValidateSelectedValues(Localize("l35.selectColumn"), null))
            {
                return false;
            }
            return true;
        }

        public string ColumnName
        {
            get
            {
                if (IsNewColumnSelected())
                {
                    // Trimmed, so text typed as "  Sales " reads as "Sales". Comparisons in
                    // CollectChanges and the uniqueness check use the trimmed value.
                    return newColumnBox.Text.Trim();
                }
                else
                {
                    return existingColumnPicker.SelectedValue;
                }
            }
            set
            {
                if (IsNewColumnSelected())
                {
                    newColumnBox.Text = value;
                }
                else
                {
                    existingColumnPicker.SelectedValue = value;
                }
            }
        }

        public bool IsNewColumnSelected()
        {
            // Reads IsChecked.Value, so the radio must hold true or false. A null state would
            // throw.
            return newColumnRadio.IsChecked.Value;
        }

        public void SetMode(bool isNewColumn)
        {
            newColumnRadio.IsChecked = isNewColumn;
            existingColumnRadio.IsChecked = !isNewColumn;
            WpfUtil.SetVisibility(isNewColumn, newColumnBox);
            WpfUtil.SetVisibility(!isNewColumn, existingColumnPicker);
        }

        private void newColumnRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing first means the newly chosen mode starts from an empty name instead of
            // carrying over the previous one.
            ColumnName = string.Empty;
            SetMode(true);
            RaiseChanged(EventArgs.Empty);
        }

        private void existingColumnRadio_Checked(object sender, RoutedEventArgs e)
        {
            ColumnName = string.Empty;
            SetMode(false);
            RaiseChanged(EventArgs.Empty);
        }

        private void newColumnBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes the current ColumnName, which is the trimmed text in this mode.
            RaiseNameChanged(new StringEventArgs(ColumnName));
        }

        private void existingColumnPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseNameChanged(new StringEventArgs(ColumnName));
        }

        public void FocusInput()
        {
            // Always focuses the new-column radio, whichever mode is active.
            newColumnRadio.Focus();
        }

        private string Localize(string resourceKey)
        {
            // Falls back to an empty string when no localized text is found, so validation labels
            // are never null.
            return Localizer.Localize(this, resourceKey) ?? string.Empty;
        }

        public void AddNameChangedHandler(StringEventHandler handler)
        {
            nameChanged += handler;
        }

        public void RemoveNameChangedHandler(StringEventHandler handler)
        {
            nameChanged -= handler;
        }

        private void RaiseChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        private void RaiseNameChanged(StringEventArgs e)
        {
            nameChanged?.Invoke(this, e);
        }
    }
}

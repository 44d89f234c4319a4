using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Morph.Util;

/// <summary>
/// Every time something similar in validation is needed in the code, it should be added here.
/// Validation calls should be as terse as possible in the calling code.
/// </summary>
internal static class DesktopValidationUtil
{
    /// <summary>
    /// Validates that a textbox has been specified. If not, it shows an error and the textbox gets focus on OK.
    /// </summary>
    /// <param name="textBox">The textbox to check.</param>
    /// <param name="name">Name of the textbox to show in the error message, i.e. Foo in the message 'Foo is not specified.'</param>
    /// <param name="allowWhiteSpace">Whether whitespace also counts as 'input'.</param>
    /// <param name="beforeMessageCallback">An action to invoke before the invalid message is shown.</param>
    /// <param name="plural">Plural or not. Used for formatting the message with the correct copy of the verb 'to be', 'is' or 'are'.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateRequiredTextBox(TextBox textBox, string name, bool allowWhiteSpace = false, Action? beforeMessageCallback = null, bool plural = false)
    {
        // Without allowWhiteSpace, input of only spaces is trimmed to empty and fails.
        if (string.IsNullOrEmpty(allowWhiteSpace ? textBox.Text : textBox.Text.Trim()))
        {
            // The callback runs before focus and the message, so it can first make the control
            // reachable, for example by switching tabs.
            beforeMessageCallback?.Invoke();

            // Focus is set before the modal message box, and the box is given the textbox as well.
            textBox.Focus();
            string be = plural ? "are" : "is";
            MessageBoxHelper.ErrorMessageBox($"{name} {be} not specified.", textBox);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates that at least one of the given checkboxes is checked.
    /// </summary>
    /// <param name="optionName">The name of the checkbox, used in the message.</param>
    /// <param name="beforeMessageCallback">An action to invoke before the invalid message is shown.</param>
    /// <param name="checkBoxes">The checkboxes to examine.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateAtLeastOneChecked(string optionName, Action beforeMessageCallback, params CheckBox[] checkBoxes)
    {
        // A params array is only null when null is passed explicitly. An empty array passes this
        // check and then fails validation, with nothing to focus.
        if (checkBoxes == null)
        {
            throw new ArgumentNullException(nameof(checkBoxes));
        }

        // An indeterminate (null) state counts as unchecked.
        if (checkBoxes.Any(cb => cb.IsChecked.GetValueOrDefault()))
        {
            return true;
        }

        beforeMessageCallback?.Invoke();
        checkBoxes.FirstOrDefault()?.Focus();
        MessageBoxHelper.ErrorMessageBox($"At least one {optionName} should be selected.");
        return false;
    }

    /// <summary>
    /// Validates that the combobox has an item selected. If not, it shows an error and the combobox gets focus on OK.
    /// </summary>
    /// <param name="comboBox">The combobox to check.</param>
    /// <param name="name">Name of the combobox to show in the error message, i.e. Foo in the message 'Foo is not specified.'</param>
    /// <param name="beforeMessageCallback">An action to invoke before the invalid message is shown.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateRequiredComboBox(ComboBox comboBox, string name, Action? beforeMessageCallback = null)
    {
        // An editable combobox with typed text passes even when nothing in the list is selected.
        if (comboBox.IsEditable && !string.IsNullOrWhiteSpace(comboBox.Text))
        {
            return true;
        }

        // Any of these fails: no selection, a null value, or a value whose text is empty.
        if (comboBox.SelectedIndex == -1 || comboBox.SelectedValue == null || comboBox.SelectedValue.ToString() == string.Empty)
        {
            beforeMessageCallback?.Invoke();
            comboBox.Focus();
            // Unlike the textbox check, this message goes through the localizer.
            MessageBoxHelper.ErrorMessageBox($"{name} {Localizer.Localize("is not specified")}.", comboBox);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates that a password box has been specified. If not, it shows an error and the password box gets focus on OK.
    /// </summary>
    /// <param name="pwdBox">The password box to check.</param>
    /// <param name="name">Name of the textbox to show in the error message, i.e. Foo in the message 'Foo is not specified.'</param>
    /// <param name="beforeMessageCallback">An action to invoke before the invalid message is shown.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateRequiredPasswordBox(PasswordBox pwdBox, string name, Action? beforeMessageCallback = null)
    {
        // The password is not trimmed, so a password of only spaces passes.
        if (string.IsNullOrEmpty(pwdBox.Password))
        {
            beforeMessageCallback?.Invoke();

            pwdBox.Focus();
            MessageBoxHelper.ErrorMessageBox($"{name} is not specified.", pwdBox);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates that a column name textbox doesn't contain invalid characters.
    /// </summary>
    /// <param name="textBox">The textbox to check.</param>
    /// <param name="name">Name of the textbox to show in the error message, i.e. Name or Foo, in the message 'Name can't contain invalid characters' or 'Foo can't contain invalid characters'.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateColumnNameTextBox(TextBox textBox, string name)
    {
        if (!ValidationUtil.IsValidColumnName(textBox.Text))
        {
            textBox.Focus();
            MessageBoxHelper.ErrorMessageBox($"{name} cannot contain square brackets or non-printable characters.", textBox);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates that there is no cyclical dependency between the table of the given <paramref name="action"/>, and a given table <paramref name="table"/>. 
    /// If there is, it shows an error and focuses the given <paramref name="controlToFocus"/> on OK.
    /// </summary>
    /// <param name="action">The action to check.</param>
    /// <param name="table">The table to check.</param>
    /// <param name="controlToFocus">The control to focus on validation failure.</param>
    /// <param name="tableName">The table name to use in the message.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateCyclicalDependency(ActionBase action, Table? table, Control controlToFocus, string tableName = "table")
    {
        return ValidateCyclicalDependency(action.Table, table, controlToFocus, tableName);
    }

    /// <summary>
    /// Validates that there is no cyclical dependency between a given 1st table <paramref name="tbl"/> and a 2nd given table <paramref name="tblCheck"/>. 
    /// If there is, it shows an error and focuses the given <paramref name="controlToFocus"/> on OK.
    /// </summary>
    /// <param name="tbl">1st table.</param>
    /// <param name="tblCheck">2nd table to verify for a circular dependency with the 1st.</param>
    /// <param name="controlToFocus">The control to focus on validation failure.</param>
    /// <param name="tableName">The table name to use in the message.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateCyclicalDependency(Table? tbl, Table? tblCheck, Control controlToFocus, string tableName = "table")
    {
        // tbl may be null here; how IsTableCyclicallyDependent treats null decides the result.
        if (MorphUtil.IsTableCyclicallyDependent(tbl, tblCheck))
        {
            controlToFocus?.Focus();
            MessageBoxHelper.ErrorMessageBox($"There is a cyclical dependency between the table containing this action and {tableName}. Please select another table.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates that the given column name is unique in the given metadataset's columns. I.e., if there is another column in the dataset with the same name.
    /// </summary>
    /// <param name="textBox">The textbox to check.</param>
    /// <param name="mds">The metadataset to check.</param>
    /// <param name="columnName">The column name to check for.</param>
    /// <param name="datasetName">The dataset name to use in the message.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateUniqueColumnName(TextBox textBox, MetaDataset? mds, string columnName, string datasetName)
    {
        // Only calculated metadatasets are checked. Any other kind, including null as far as
        // IsCalculated allows, passes without looking up the column.
        if (MetaDataset.IsCalculated(mds) && ContractsUtil.ColumnExists(columnName, mds!.Dataset))
        {
            textBox.Focus();
            MessageBoxHelper.ErrorMessageBox($"The {columnName} column already exists in the {datasetName} dataset.", textBox);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates that there are no duplicate names in the given range of names.
    /// </summary>
    /// <param name="names">The range of names to check.</param>
    /// <param name="getControlToFocusCallback">A callback that can be used to retrieve the control to focus, given the 1st duplicate name.</param>
    /// <param name="namesText">The 'names' text to use in the message. Defaults to 'names' if not set.</param>
    /// <param name="nameText">The 'name' text to use in the message. Defaults to 'name' if not set.</param>
    /// <param name="beforeMessageCallback">An action to invoke before the invalid message is shown.</param>
    /// <returns><see langword="true"/> if validation passed, <see langword="false"/> otherwise.</returns>
    public static bool ValidateDuplicateNames(IEnumerable<string> names, Func<string, Control?>? getControlToFocusCallback, string namesText = "names", string nameText = "name", Action? beforeMessageCallback = null)
    {
        // The result is enumerated several times below (Any, First, Count, FormatStrings).
        var nonUnique = StringUtil.GetDuplicateStrings(names, false);
        if (nonUnique.Any())
        {
            beforeMessageCallback?.Invoke();

            Control? ctl = null;
            if (getControlToFocusCallback != null)
            {
                // Only the first duplicate is used to pick the control to focus. All duplicates
                // are listed in the message.
                ctl = getControlToFocusCallback(nonUnique.First());
                if (ctl != null)
                {
                    ReflectionUtil.InvokeInstanceMethod(ctl, "Focus", null);
                }
            }

            // "is" versus "s are" turns the default "name" into "name is" or "names are".
            MessageBoxHelper.ErrorMessageBox($"All {namesText} must be unique. The following {nameText}{(nonUnique.Count == 1 ? " is" : "s are")} not unique:\r\n{StringUtil.FormatStrings(nonUnique, ", ")}.", ctl);
            return false;
        }
        return true;
    }

    /// <summary>
    /// If this project is unsaved and you put a relative path, we can't do anything about that - the path will be invalid.
    /// Don't allow this.
    /// For all other cases, validation will pass.
    /// </summary>
    /// <param name="proj">The project to use for checking the saved status.</param>
    /// <param name="path">The path to verify.</param>
    /// <param name="controlToFocus">The control to focus on failed validation.</param>
    /// <returns><see langword="true"/> if validation succeeded, <see langword="false"/> otherwise.</returns>
    public static bool ValidateRelativePath(Project proj, string path, Control? controlToFocus = null)
    {
        // Rooted paths always pass. Relative paths fail only when the project has never been
        // saved, that is, when it has no file path.
        if (!Path.IsPathRooted(path) && string.IsNullOrEmpty(proj.FilePath))
        {
            controlToFocus?.Focus();
            MessageBoxHelper.ErrorMessageBox("You're using a relative path in an unsaved project. Please save the project first, or use an absolute path.", controlToFocus);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates the decimal and thousands separators as having different values.
    /// </summary>
    /// <param name="decimalSeparator">The decimal separator to test.</param>
    /// <param name="thousandSeparator">The thousand separator to test.</param>
    /// <param name="controlToFocus">The control to focus if validation fails.</param>
    /// <returns><see langword="true"/> if validation succeeded, <see langword="false"/> otherwise.</returns>
    public static bool ValidateDecimalAndThousandSeparators(DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, Control? controlToFocus = null)
    {
        if (ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator))
        {
            controlToFocus?.Focus();
            MessageBoxHelper.ErrorMessageBox($"Both decimal and thousand separators can't be set to the same value ({decimalSeparator.GetEnumDescription()}).", controlToFocus);
            return false;
        }
        return true;
    }
}

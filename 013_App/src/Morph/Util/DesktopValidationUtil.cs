using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Util
{
    /// <summary>
    /// A collection of generic static UI validation functions. These are specific to this solution because they depend on a
    /// MessageBoxHelper. 
    /// </summary>
    internal static class DesktopValidationUtil
    {
        /// <summary>
        /// Returns true when the text box holds a value. Unless allowWhiteSpace is set, text of
        /// only spaces counts as empty. The callback runs before focus and the message, so a caller
        /// can first reveal the tab or panel holding the box.
        /// </summary>
        public static bool ValidateRequiredTextBox(TextBox textBox, string name, bool allowWhiteSpace = false,
            Action beforeMessageCallback = null)
        {
            // textBox.Text is read without a null check, so a null Text would throw here rather
            // than fail validation.
            if (string.IsNullOrEmpty(allowWhiteSpace ? textBox.Text : textBox.Text.Trim()))
            {
                beforeMessageCallback?.Invoke();

                // bring focus to the input control with the error
                textBox.Focus();

                // show a message box to clue the user in to the error
                MessageBoxHelper.ErrorMessageBox(name + " is not specified.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// An editable combo box passes on typed text alone, even when nothing in its list is
        /// selected.
        /// </summary>
        public static bool ValidateRequiredComboBox(ComboBox comboBox, string name, Action beforeMessageCallback = null)
        {
            if (comboBox.IsEditable && !string.IsNullOrWhiteSpace(comboBox.Text))
                return true;

            // Three cases count as no selection: no index, a null SelectedValue, or a value whose
            // string form is empty.
            if (comboBox.SelectedIndex == -1 || comboBox.SelectedValue == null ||
                (comboBox.SelectedValue.ToString() == string.Empty))
            {
                beforeMessageCallback?.Invoke();

                // bring focus to the input control with the error
                comboBox.Focus();

                // show a message box to clue the user in to the error
                MessageBoxHelper.ErrorMessageBox(name + " is not specified.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only an empty password fails. A password made of spaces is accepted on purpose, because
        /// spaces are valid password characters.
        /// </summary>
        public static bool ValidateRequiredPasswordBox(PasswordBox pwdBox, string name, Action beforeMessageCallback = null)
        {
            if (string.IsNullOrEmpty(pwdBox.Password))
            {
                beforeMessageCallback?.Invoke();

                // bring focus to the input control with the error
                pwdBox.Focus();

                // show a message box to clue the user in to the error
                MessageBoxHelper.ErrorMessageBox(name + " is not specified.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// This check has no beforeMessageCallback, so it cannot reveal a hidden container before
        /// it focuses the box.
        /// </summary>
        public static bool ValidateColumnNameTextBox(TextBox textBox, string name)
        {
            if (!ValidationUtil.IsValidColumnName(textBox.Text))
            {
                // bring focus to the input control with the error
                textBox.Focus();

                // show a message box to clue the user in to the error
                MessageBoxHelper.ErrorMessageBox(name + " cannot contain square brackets or non-printable characters.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Ensure there's no cyclical dependency between action.Table and table. If there is a cyclical dependency,
        /// shows an error message and focuses a control.
        /// </summary>
        public static bool ValidateCyclicalDependency(ActionBase action, Table table, Control controlToFocus,
            string tableName = "table")
            => ValidateCyclicalDependency(action.Table, table, controlToFocus, tableName);

        /// <summary>
        /// Ensure there's no cyclical dependency between tbl and tblCheck. If there is a cyclical dependency,
        /// shows an error message and focuses a control.
        /// </summary>
        public static bool ValidateCyclicalDependency(Table tbl, Table tblCheck, Control controlToFocus,
            string tableName = "table")
        {
            // Both overloads funnel into this check. controlToFocus may be null, and then only the
            // message is shown.
            if (MorphUtil.IsTableCyclicallyDependent(tbl, tblCheck))
            {
                controlToFocus?.Focus();

                MessageBoxHelper.ErrorMessageBox(
                    $"There is a cyclical dependency between the table containing this action and {tableName}. Please select another table.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// The check runs only for a calculated MetaDataset. For any other dataset a clashing
        /// column name still passes.
        /// </summary>
        public static bool ValidateUniqueColumnName(TextBox textBox, MetaDataset mds, string columnName, string datasetName)
        {
            if (MetaDataset.IsCalculated(mds) && ContractsUtil.ColumnExists(columnName, mds.Dataset))
            {
                // bring focus to the input control with the error
                textBox.Focus();

                // show a message box to clue the user in to the error
                MessageBoxHelper.ErrorMessageBox($"The {columnName} column already exists in the {datasetName} dataset.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Duplicate names break project files, among other things. The first name that's duplicated is the one that gets selected.
        /// </summary>
        public static bool ValidateDuplicateNames(IEnumerable<string> names, Func<string, Control> getControlToFocusCallback,
            string namesText = "names", string nameText = "name", Action beforeMessageCallback = null)
        {
            // Only the first duplicate drives focus, but every duplicate is listed in the message.
            // With two duplicates the text reads "names are"; with one it reads "name is".
            List<string> duplicateNames = names.GetDuplicateStrings(false);
            if (duplicateNames.Any())
            {
                beforeMessageCallback?.Invoke();

                // bring focus to the input control with the error
                if (getControlToFocusCallback != null)
                {
                    var c = getControlToFocusCallback(duplicateNames.First());
                    // Focus is called by reflection, so the callback may return any control type
                    // that has a Focus method. A null result skips the focus step.
                    c?.InvokeInstanceMethod("Focus");
                }

                // show a message box to clue the user in to the error
                MessageBoxHelper.ErrorMessageBox(
                    $"All {namesText} must be unique. The following {nameText}{((duplicateNames.Count == 1) ? " is" : "s are")} not unique:\r\n{duplicateNames.FormatStrings(", ")}.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// A relative path can't be used while the project hasn't been saved yet.
        /// </summary>
        public static bool ValidateRelativePath(Project proj, string path, Control controlToFocus = null)
        {
            // Rooted paths always pass. A relative path fails only while proj.FilePath is empty,
            // because there is no project folder to resolve it against.
            if (!Path.IsPathRooted(path) && string.IsNullOrEmpty(proj.FilePath))
            {
                controlToFocus?.Focus();

                MessageBoxHelper.ErrorMessageBox(
                    $"You're using a relative path in an unsaved project. Please save the project first, or use an absolute path.");

                return false;
            }

            return true;
        }
    }
}

#region Using Directives

using System.IO;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Controls;

#endregion

/// <summary>
/// Each check focuses the control and shows an error callout when its input is rejected. It returns
/// false on rejection and true otherwise.
/// </summary>
internal static class ValidationHelper
{
	public static bool ValidateTextBox(TextBox   textBoxControl, string fieldName, bool preserveWhiteSpaces,
	                                   Action    onFixFunction,  bool  showAsError)
	{
		// When whitespace is not preserved, a value made only of spaces counts as blank.
		var fieldValue = preserveWhiteSpaces ? textBoxControl.Text : textBoxControl.Text.Trim();

		if (string.IsNullOrEmpty(fieldValue))
		{
			// Runs before Focus, so the callback can first make the control reachable, such as by
			// switching tabs. Null callbacks are skipped.
			onFixFunction?.Invoke();
			textBoxControl.Focus();

			var showAs = showAsError ? "error" : "warning";
			MessageDialogs.ShowError($"{fieldName} can not be blank, please specify {showAs} message here.",
			                         textBoxControl);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Checks that no name of the list occurs twice (compared as written). At the first repeated name it runs the fix
	/// callback, focuses the control that shows that name and shows the error (its title above its text), and fails.
	/// </summary>
	public static bool ValidateUnique(IList<string> names, Func<string, Control> findControl, string title, string message,
	                                  Action onFixFunction)
	{
		var seen = new HashSet<string>();
		foreach (var name in names)
		{
			if (seen.Add(name))
				continue;

			onFixFunction?.Invoke();
			var control = findControl(name);
			control?.Focus();
			MessageDialogs.ShowError(title + Environment.NewLine + Environment.NewLine + message, control);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Checks that no value of the list occurs twice, compared trimmed and ignoring case (as the key/value editor's
	/// add button compares a new key). At the first repeated value it runs the fix callback, focuses the control that
	/// shows that value and shows the error, and fails; <paramref name="itemsName"/> names the items in the plural.
	/// </summary>
	public static bool DoControlsHaveDuplicateValue(IList<string> values, Func<string, Control> findControl,
	                                                string itemsName, Action onFixFunction)
	{
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (var value in values)
		{
			if (seen.Add((value ?? string.Empty).Trim()))
				continue;

			onFixFunction?.Invoke();
			var control = findControl(value);
			control?.Focus();
			MessageDialogs.ShowError(string.Format("The list is not allowed to contain any duplicate {0}.", itemsName), control);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Checks that every referenced name can still be found: the control that shows a name (a
	/// Morph.Controls.MissableComboBox) must not list it as "not found" (the entry it adds for a value missing from its
	/// list). At the first such name it runs the fix callback, focuses that control and shows the message, and fails.
	/// Read from the column mapping grid (Views.MappingGrid), which hands it the mapped names, the row box of each and
	/// Strings.ReferencedColumnCantBeFound.
	/// </summary>
	public static bool ValidateAll(IEnumerable<string> names, Func<string, Control> findControl, string message,
	                               Action onFixFunction)
	{
		foreach (var name in names)
		{
			var control = findControl(name);
			if (!(control is MissableComboBox box && box.SelectedItem is MissableListItem<string> item &&
			      item.AdditionalText == StringsEnUs.NotFound))
				continue;

			onFixFunction?.Invoke();
			control.Focus();
			MessageDialogs.ShowError(message, control);
			return false;
		}

		return true;
	}

	public static bool ValidateComboBox(ComboBox  comboBoxControl, string fieldName, Action onFixFunction)
	{
		var selectedIndex = comboBoxControl.SelectedIndex;
		// An editable combo box with typed, non-whitespace text passes even if nothing is
		// selected.
		if (comboBoxControl.IsEditable && !string.IsNullOrWhiteSpace(comboBoxControl.Text))
			return true;

		// Rejects no selection, a null SelectedValue, or a SelectedValue whose text is empty.
		if (selectedIndex == -1 || comboBoxControl.SelectedValue == null ||
		    comboBoxControl.SelectedValue.ToString() == string.Empty)
		{
			onFixFunction?.Invoke();
			comboBoxControl.Focus();
			MessageDialogs.ShowError($"{fieldName} has {Localizer.Localize("no value")} - please, select message value here.", comboBoxControl);
			return false;
		}

		return true;
	}

	public static bool ValidatePasswordBox(PasswordBox passwordBoxControl, string fieldName, Action onFixFunction)
	{
		// Whitespace is not trimmed here, so a password of spaces passes.
		if (string.IsNullOrEmpty(passwordBoxControl.Password))
		{
			onFixFunction?.Invoke();
			passwordBoxControl.Focus();
			MessageDialogs.ShowError($"{fieldName} can not be blank, please enter message value here.", passwordBoxControl);
			return false;
		}

		return true;
	}

	public static bool ValidateColumnName(TextBox textBoxControl, string fieldName)
	{
		// The whole column-name rule lives in ValidationUtil.IsValidColumnName; the raw, untrimmed
		// text is checked.
		var isValidColumnName = ValidationUtil.IsValidColumnName(textBoxControl.Text);
		if (!isValidColumnName)
		{
			textBoxControl.Focus();
			MessageDialogs.ShowError($"{fieldName} can not be blank, please enter message value here.", textBoxControl);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks the action's own table against the given table.
	/// </summary>
	public static bool ValidateTableDependency(ActionBase action, Table table, Control control,
	                                           string     actionName)
	{
		return ValidateTableDependency(action.Table, table, control, actionName);
	}

	public static bool ValidateTableDependency(Table table, Table dependentTable, Control control,
	                                           string  actionName)
	{
		var isCyclicallyDependent = MorphUtil.IsTableCyclicallyDependent(table, dependentTable);
		if (isCyclicallyDependent)
		{
			// control may be null; the focus call is then skipped.
			control?.Focus();
			MessageDialogs.ShowError($"Cyclically dependent {actionName}s are not supported for same table!");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Checks that the chosen table is still one of the tables of the action's module (one chosen earlier may have
	/// been removed since); otherwise focuses the control and shows the message.
	/// </summary>
	public static bool ValidateTableExists(ActionBase action, Table table, Control control, string message)
	{
		if (action.Table?.Module != null && !action.Table.Module.Tables.Contains(table))
		{
			control?.Focus();
			MessageDialogs.ShowError(message);
			return false;
		}

		return true;
	}

	public static bool ValidateCalculatedColumn(TextBox textBoxControl, MetaDataset metaDataset, string fieldName, string refName)
	{
		// Only calculated datasets are checked for a clashing column name.
		var exist = MetaDataset.IsCalculated(metaDataset) && ContractsUtil.ColumnExists(fieldName, metaDataset.Dataset);
		if (exist)
		{
			textBoxControl.Focus();
			MessageDialogs.ShowError($"Calculated field '{fieldName}' name is already in use by '{refName}' table.", textBoxControl);
			return false;
		}

		return true;
	}

	public static bool ValidateProjectPath(Project project, string filePath, Control control)
	{
		// A relative path needs a saved project file, so it fails only when filePath is not rooted
		// and the project has no FilePath.
		if (!Path.IsPathRooted(filePath) && string.IsNullOrEmpty(project.FilePath))
		{
			control?.Focus();
			MessageDialogs.ShowError("You need to save project file first!", control);
			return false;
		}

		return true;
	}

	public static bool ValidateSeparators(DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, Control control)
	{
		// Rejects a decimal separator and a thousand separator that are the same.
		if (ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator))
		{
			control?.Focus();
			MessageDialogs.ShowError(string.Format("Too smart, huh?! Both selected separators '{0}' are the same.",
			                                       EnumUtil.GetEnumDescription(decimalSeparator)),
			                         control);
			return false;
		}

		return true;
	}
}

/*
 * Sets up a name selector for column names with localized labels, a fixed height and pasting
 * enabled, and registers a callback that accepts pasted text only if it passes column-name
 * validation.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Controls.NameSelector;
using System.Windows;
using System.Windows.Controls;

namespace Views;

internal sealed class ColumnNameSelector : NameSelector
{
	public ColumnNameSelector()
	{
		FieldName = LocalizedText.htr(-1439026995);
		// Only this text goes through Localizer.Localize; the others are assigned straight from
		// LocalizedText.htr.
		RemoveButtonText = Localizer.Localize(LocalizedText.htr(-1439026992));
		base.Height = 300.0;
		AllowPaste = true;
		PasteDialogTitle = LocalizedText.htr(-1439026894);
		PasteDialogAddReplaceOptions = LocalizedText.htr(-1439026935);
		PastedValueValidationCallback = IsValidPastedValue;
	}

	private bool IsValidPastedValue(string value)
	{
		return ValidationUtil.IsValidColumnName(value);
	}
}

/*
 * Configures a NameSelector for column names: the label and remove-button text come from
 * resources, the height is fixed at 300, and pasting is enabled with its own dialog title and
 * add/replace text. Each pasted value is kept only if ValidationUtil.IsValidColumnName accepts it.
 */
using Morph.Controls.NameSelector;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Views
{
	/// <summary>
	/// NameSelector for column names
	/// </summary>
	internal sealed class ColumnNameSelector : NameSelector
	{
		#region constructors

		public ColumnNameSelector()
		{
			FieldName = ResourceStrings.ResolveString(548569909);
			RemoveButtonText = Localizer.Localize(ResourceStrings.ResolveString(548569896));
			Height = 300;
			AllowPaste = true;
			PasteDialogTitle = ResourceStrings.ResolveString(548569802);
			PasteDialogAddReplaceOptions = ResourceStrings.ResolveString(548569841);

			PastedValueValidationCallback = (s) =>
			{
				return ValidationUtil.IsValidColumnName(s);
			};
		}

		#endregion constructors
	}
}

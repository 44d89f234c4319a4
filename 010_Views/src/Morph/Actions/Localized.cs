namespace Morph.Actions;

/// <summary>
/// Texts of the call parameter list (CallParametersControl): its reorder dialog's key, the caption over the values
/// (columns or values assigned) and the message for a row without a parameter name. Each text is its name, the key
/// the localizer looks it up by, as in LocalizationConstants.
/// </summary>
internal static class Localized
{
	public static string ReorderCallParametersCaption => nameof(ReorderCallParametersCaption);

	public static string AssignColumnsCaption => nameof(AssignColumnsCaption);

	public static string AssignValuesCaption => nameof(AssignValuesCaption);

	public static string CheckParameterCountMessage => nameof(CheckParameterCountMessage);
}

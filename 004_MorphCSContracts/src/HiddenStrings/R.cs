/// <summary>
/// Resource strings read as R.&lt;key&gt; (the chart view properties panel's captions and messages): each is the marker
/// made from its key alone ("_" + key); no text is decoded.
/// </summary>
public static class R
{
	public const string ChartPropertiesMiniHelp = "_ChartPropertiesMiniHelp";
	public const string ChartPropertiesTitle = "_ChartPropertiesTitle";
	public const string ErrorResizingControl = "_ErrorResizingControl";
	public const string TextPreValidation = "_TextPreValidation";
	public const string TextPreValidationPostfix = "_TextPreValidationPostfix";
	public const string LabelCore = "_LabelCore";
	public const string LabelData = "_LabelData";

	/// <summary>
	/// The text of a resource key as the panels read it (R.ChartPropertiesTitle.Resource()): the key is already the
	/// marker, which is returned as it is; nothing is looked up or decoded.
	/// </summary>
	public static string Resource(this string key) => key;
}

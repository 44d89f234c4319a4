namespace Views
{
	/// <summary>
	/// Limits what an export includes: everything, only parameters, or parameters other than the
	/// current one.
	/// </summary>
	public enum ExportScope
	{
		Normal,
		ParametersOnly,
		ParametersExceptCurrent
	}
}

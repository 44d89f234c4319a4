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
		ParametersExceptCurrent,
		// The name the rule editor and the column selector read for the scope that includes everything
		Default = Normal
	}
}

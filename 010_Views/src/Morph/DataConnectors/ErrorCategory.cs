namespace Morph.DataConnectors
{
	/// <summary>
	/// Log messages of the data connector list: the remove, copy and paste commands log a failure
	/// under this text before they show the error to the user.
	/// </summary>
	internal static class ErrorCategory
	{
		public const string CommandCategory = "Data connector command failed";
	}
}

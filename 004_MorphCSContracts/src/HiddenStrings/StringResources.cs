/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("#" + id); no text is decoded.
/// </summary>
public static class StringResources
{
	public static string Get(int id) => "#" + id;

	public static string GetString(int id) => "#" + id;

	public static string bcp(int id) => "#" + id;

	public static string cyz(int id) => "#" + id;

	// Named entries (ExportSharePointListAction): each is the marker made from its key alone ("#" + key).
	public const string AutomaticColumnMappingMode = "#AutomaticColumnMappingMode";
	public const string DataConnector = "#DataConnector";
	public const string ExplicitColumnMappingMode = "#ExplicitColumnMappingMode";
	public const string ExportSharePointListAction = "#ExportSharePointListAction";
	public const string ListTitle = "#ListTitle";
	public const string SourceColumn = "#SourceColumn";
	public const string TargetColumn = "#TargetColumn";
}

/// <summary>
/// Accessor of the hidden strings: returns a marker made from the id alone ("_" + id); no text is decoded.
/// </summary>
public static class StringResources
{
	public static string Get(int id) => "_" + id;

	public static string GetString(int id) => "_" + id;

	public static string bcp(int id) => "_" + id;

	public static string cyz(int id) => "_" + id;

	// Named entries (ExportSharePointListAction): each is the marker made from its key alone ("_" + key).
	public const string AutomaticColumnMappingMode = "_AutomaticColumnMappingMode";
	public const string DataConnector = "_DataConnector";
	public const string ExplicitColumnMappingMode = "_ExplicitColumnMappingMode";
	public const string ExportSharePointListAction = "_ExportSharePointListAction";
	public const string ListTitle = "_ListTitle";
	public const string SourceColumn = "_SourceColumn";
	public const string TargetColumn = "_TargetColumn";

	// Named entries (ExportTableauAction).
	public const string About = "_About";
	public const string ColumnsAreNotSpecified = "_ColumnsAreNotSpecified";
	public const string DataSource = "_DataSource";
	public const string ExportTableauActionFile = "_ExportTableauActionFile";
	public const string ExportTableauActionServer = "_ExportTableauActionServer";
	public const string File = "_File";
	public const string FileName = "_FileName";
	public const string ProjectName = "_ProjectName";
	public const string Server = "_Server";
}

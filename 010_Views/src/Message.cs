/// <summary>
/// Texts of the connector editors and the file transfer editors (a resource class the tree does not hold; each
/// text is read off its name).
/// </summary>
internal static class Message
{
    public const string DataConnector_TestConfigurationSucceeded = "Test configuration succeeded.";
    public const string DataConnector_TestConfigurationFailed = "Test configuration failed.";
    public const string DataConnector_BigQuery_GetProjectsFailed = "Could not get the BigQuery projects.";
    public const string DataConnector_ExportTimeout = "Export timeout";
    public const string Transformations_Local_Folder = "Local folder";
    public const string Transformations_Remote_File = "Remote file";
    public const string Transformations_Make_Choice = "Make a choice";
    public const string Transformations_Options = "Options";
    public const string Transformations_FileExistsAction = "If the file exists";
}

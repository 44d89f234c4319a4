/// <summary>
/// The names a job's commands and project task are saved under (attributes and elements) and notified by.
/// </summary>
internal static class ConstantStrings
{
    public const string CommandSetNameAttributeName = "Name";
    public const string CommandSetCommandAttributeName = "Command";
    public const string CommandSetProjectAttributeName = "Project";
    public const string CommandParameters = "Parameters";
    public const string CommantElementName = "Command";
    public const string CommandTypeCommandKey = "ProjectPath";
    public const string CommandTypeNameKey = "DisplayName";
    public const string CommandTypeProjectKey = "ProjectName";
    public const string CommandTypeResultTableName = "ResultTableName";
}

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Element and attribute names of the Tableau and SQL commands' settings, each the name of the member it
    /// holds; the commands also name the properties by them in validation messages.
    /// </summary>
    internal static class Resource
    {
        public const string FileExistsOption = "FileExistsOption";
        public const string FileName = "FileName";
        public const string Filters = "Filters";
        public const string FlowName = "FlowName";
        public const string Name = "Name";
        public const string PageOrientation = "PageOrientation";
        public const string PageSize = "PageSize";
        public const string Parameters = "Parameters";
        public const string ProjectId = "ProjectId";
        public const string ProjectName = "ProjectName";
        public const string Schema = "Schema";
        public const string TableName = "TableName";
        public const string Task = "Task";
        public const string TypeHint = "TypeHint";
        public const string UseSchema = "UseSchema";
        public const string Value = "Value";
        public const string ViewId = "ViewId";
        public const string ViewName = "ViewName";
        public const string WorkbookId = "WorkbookId";
        public const string WorkbookName = "WorkbookName";
    }
}

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names, validation property names and texts of the hierarchy path action and of the HTTP
    /// headers (HttpHeader, HttpHeaderCollection) declared beside it. Header and Value serve both
    /// as XML names and as the headers' property and column names.
    /// </summary>
    public static partial class Resources
    {
        public const string KeyColumnName = "KeyColumnName";
        public const string ParentKeyColumnName = "ParentKeyColumnName";
        public const string PathType = "PathType";
        public const string ItemsColumnName = "ItemsColumnName";
        public const string ReversePaths = "ReversePaths";
        public const string Header = "Header";
        public const string Value = "Value";

        public const string ErrorKeyColumn = "Key column";
        public const string ErrorParentColumn = "Parent key column";
        public const string ErrorLablesColumn = "Labels column";
        public const string DuplicateNames = "header names";

        public const string CalculateHierarchyPaths = "Calculate hierarchy paths";
        public const string DocumentCalculateHierarchyPathIn = "Calculate hierarchy paths";
        public const string DocumentUsingValuesInColumnAsLabel = " using the keys in column ";
        public const string DocumentAndColumnWithValuesReferencingParentKeyAs = " and the parent keys in column ";
        public const string DocumentReversePath = "The paths are reversed. ";
        public const string DocumentPathWillContainValues = "The paths contain the values of column ";
        public const string DocumentSegments = " as segments.";
        public const string DocumentPathWillContainKeys = "The paths contain the keys as segments.";

        public const string DisplayEmptyValue = "(empty)";
        public const string DisplayIs = " = ";
        public const string DescriptionUnknown = "";
    }
}

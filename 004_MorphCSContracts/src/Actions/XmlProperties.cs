namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML element and attribute names of ConstructHttpResponseAction, ConstructJsonAction, ConvertDataTypesAction: Save writes and ReadOverride reads each under the same constant.
    /// </summary>
    public static class XmlProperties
    {
        public const string ColumnName = "ColumnName";
        public const string ColumnNames = "ColumnNames";
        public const string Conversion = "Conversion";
        public const string DecimalSeparator = "DecimalSeparator";
        public const string ExcludeNullsFromArrays = "ExcludeNullsFromArrays";
        public const string FailureOption = "FailureOption";
        public const string GroupByColumns = "GroupByColumns";
        public const string GroupColumns = "GroupColumns";
        public const string MakeArrayForSingleObject = "MakeArrayForSingleObject";
        public const string Mode = "Mode";
        public const string NumberFormat = "NumberFormat";
        public const string Response = "Response";
        public const string ResponseType = "ResponseType";
        public const string ThousandSeparator = "ThousandSeparator";
    }
}

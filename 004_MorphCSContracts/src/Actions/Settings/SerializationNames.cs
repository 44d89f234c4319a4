namespace Morph.CSContracts.Settings
{
    /// <summary>
    /// XML attribute and element names of the text encoding and separator settings and of the
    /// to-do and trim-by-condition actions; each is the name of the property it saves.
    /// </summary>
    public static class SerializationNames
    {
        public const string SourceEncoding = "SourceEncoding";
        public const string SourceCodePage = "SourceCodePage";
        public const string SourceSeparator = "SourceSeparator";
        public const string SourceCustomSeparator = "SourceCustomSeparator";

        public const string Condition = "Condition";
        public const string DeleteRowsBelow = "DeleteRowsBelow";
        public const string DeleteFirstMatchingRow = "DeleteFirstMatchingRow";

        public const string Columns = "Columns";
        public const string Text = "Text";
        public const string UseAssignTo = "UseAssignTo";
        public const string AssignTo = "AssignTo";
        public const string UseDueDate = "UseDueDate";
        public const string DueDate = "DueDate";
        public const string DummyValuesEnabled = "DummyValuesEnabled";
    }
}

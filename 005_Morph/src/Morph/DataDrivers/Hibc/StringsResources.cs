namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// Element and attribute names of the column metadata block of a dataset file, and the writers' messages.
    /// </summary>
    public static class StringsResources
    {
        public const string MetaColumns = "MetaColumns";
        public const string MetaColumn = "MetaColumn";
        public const string OriginalName = "OriginalName";
        public const string Width = "Width";
        public const string Format = "Format";
        public const string MetaColumnNote = "Note";
        public const string ColorGradient = "ColorGradient";
        public const string WriteError = "The column can't be written: only compressed and constant columns are stored in a dataset file.";
    }
}

namespace Morph.CSContracts.Actions.Verify
{
    /// <summary>
    /// Words the verification conditions put into their documentation texts (the text before a first-value
    /// column, the wrap around a format); the XML names they save under stand in Morph.Server.Sdk.Constants.XmlNames.
    /// </summary>
    internal static class XmlNames
    {
        public const string Value = "value";
        public const string Of = "of";
        public const string ColumnName = "column";
        public const string Format = "format";
        public const string Text = "text";
    }
}

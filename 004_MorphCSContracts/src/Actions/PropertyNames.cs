namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Property labels the steps' validation reports (ExportPlainTextAction).
    /// </summary>
    public static class PropertyNames
    {
        public const string FileName = "file name";
    }
}

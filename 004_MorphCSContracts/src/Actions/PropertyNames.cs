namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Property labels the steps name in their validation errors (ExportGoogleSheetsAction, ExportPlainTextAction).
    /// </summary>
    public static class PropertyNames
    {
        public const string BatchSize = "Batch size";
        public const string FileName = "file name";
    }
}

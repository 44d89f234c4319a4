namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Property labels the export steps name in their validation errors (ExportGoogleSheetsAction).
    /// </summary>
    public static class PropertyNames
    {
        public const string BatchSize = "Batch size";
    }
}

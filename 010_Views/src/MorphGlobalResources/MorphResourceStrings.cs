namespace MorphGlobalResources
{
    /// <summary>
    /// Texts the QlikView export editor (Morph/Controls/Transformations/ExportQlikViewTransformationControl.xaml.cs) reads:
    /// the tool tip of its open button, the field name of its table name box and the message shown when the script is
    /// asked for before the input is calculated; each text is read off its name.
    /// </summary>
    internal static class MorphResourceStrings
    {
        public const string StrProject = "Project";
        public const string STR_TableName = "Table name";
        public const string STR_RunPreviousTransformationsBeforeExport = "Run the previous transformations before the export.";
    }
}

using System.Globalization;

/// <summary>
/// The desktop's language texts by key as the report exporter and the file browser launcher read them: Get gives a
/// text, Build gives a text with its values filled in. The texts are the workflow editor's resource set
/// (Morph.Workflow.Res), where an unknown key gives the key.
/// </summary>
internal static class Res
{
    public static string Get(string key) => Morph.Workflow.Res.GetLanguageResource(key);

    public static string Build(string key, params object[] args) => string.Format(CultureInfo.CurrentCulture, Get(key), args);

    // The texts the upload editors' folder picker, the table list's placeholder table and the table selection
    // page read by name.
    public static string FileCommandOpenFieldHelper => Get(nameof(FileCommandOpenFieldHelper));

    public static string AddDatasetVirtualTable => Get(nameof(AddDatasetVirtualTable));

    public static string AddDatasetTableSelectionPageTitle => Get(nameof(AddDatasetTableSelectionPageTitle));

    // The exception dialog's (AnalysisViews.ExceptionWindow) detail labels and its default title and message.
    public static string ExceptionTypeColon => Get(nameof(ExceptionTypeColon));

    public static string ExceptionStackTraceColon => Get(nameof(ExceptionStackTraceColon));

    public static string ExceptionInnerException => Get(nameof(ExceptionInnerException));

    public static string ERRORExceptionEncountered => Get(nameof(ERRORExceptionEncountered));

    public static string ERRORExceptionEncounteredDetails => Get(nameof(ERRORExceptionEncounteredDetails));
}

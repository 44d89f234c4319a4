using Morph.CSContracts.Util;

namespace Morph.Workflow;

/// <summary>
/// The file checks of FileSystemActionHelper that tell by the extension alone (split out of FileSystemActionHelper.cs, the
/// text unchanged): the command-line parser calls them; the rest of the helper waits on another version.
/// </summary>
internal static partial class FileSystemActionHelper
{
    /// <summary>
    /// Expression-bodied, so the extension is resolved again on every access rather than cached.
    /// The same holds for the module and dataset extensions below.
    /// </summary>
    private static string ProjectFileExtension => ResourceStrings.ResolveString(548664351);

    private static string ModuleFileExtension => ResourceStrings.ResolveString(548531848);

    private static string DatasetFileExtension => ResourceStrings.ResolveString(548609004);

    /// <summary>
    /// Can it ever be imported using an import action in Morph?
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static bool CanFileBeOpened(string fileName)
    {
        // Null or empty names are rejected before the extension is read.
        if (string.IsNullOrEmpty(fileName) == true)
        {
            return false;
        }

        string ext = FileSystemUtil.SafeGetExtension(fileName).ToLower();
        // Checked by extension only; the file is not opened.
        bool ret = ext.IsOneOf(new object[]
        {
            ProjectFileExtension, ModuleFileExtension, ".csv", ".tsv", ".txt", ".ssv", ".qvd", ".xls", ".xlsx", ".xlsm", ".sas7bdat",
            ".xml", ".json", ".sav", DatasetFileExtension, ".parquet", ".py", ".zip"
        });

        return ret;
    }

    /// <summary>
    /// Is it a Morph Project file?
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static bool IsProjectFile(string fileName)
    {
        // Compared case-insensitively instead of lowercasing, so ".ABC" and ".abc" give the same
        // result.
        bool ret = StringUtil.AreStringsEqualCaseInsensitive(FileSystemUtil.SafeGetExtension(fileName), ProjectFileExtension);

        return ret;
    }
}

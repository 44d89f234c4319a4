/*
 * Brackets each FileDialog call with a shared static busy flag, so other code can ask GetIsBusy
 * whether a dialog is open. The flag is set to true just before the call and back to false once
 * the call returns.
 */
using System.Windows;
using Morph.Wpf.Common.Services;

/// <summary>
/// Wraps the file dialogs and records whether one of them is currently shown.
/// </summary>
internal static class FileDialogService
{
    /// <summary>
    /// This one flag is shared by all four wrappers. It is a plain boolean, not a counter, so
    /// whichever dialog returns first clears it for everyone.
    /// </summary>
    private static bool isBusy;

    /// <summary>
    /// Indicates whether a file dialog is currently shown.
    /// </summary>
    public static bool GetIsBusy()
    {
        return isBusy;
    }

    /// <summary>
    /// Public, so code outside the wrappers can set or clear the same flag that the dialogs use.
    /// </summary>
    public static void SetIsBusy(bool value)
    {
        isBusy = value;
    }

    public static string ShowFolderBrowser(string title, string initialDirectory, Window parent)
    {
        SetIsBusy(true);
        string result = FileDialog.ShowFolderBrowserDialog(title, initialDirectory, parent);
        SetIsBusy(false);
        return result;
    }

    /// <summary>
    /// Every argument is passed through unchanged. How fileNameOrFilter, defaultFilter and
    /// isXsvFileDialog are read is up to FileDialog.
    /// </summary>
    public static string ShowOpenFile(string title, string fileNameOrFilter, string initialDirectory, string defaultFilter, bool isXsvFileDialog, Window parent)
    {
        SetIsBusy(true);
        string result = FileDialog.ShowOpenFileDialog(title, fileNameOrFilter, initialDirectory, defaultFilter, isXsvFileDialog, parent);
        SetIsBusy(false);
        return result;
    }

    public static string[] ShowOpenFiles(string title, string fileNameOrFilter, string initialDirectory, string defaultFilter, bool isXsvFileDialog, Window parent)
    {
        SetIsBusy(true);
        string[] results = FileDialog.ShowOpenFilesDialog(title, fileNameOrFilter, initialDirectory, defaultFilter, isXsvFileDialog, parent);
        SetIsBusy(false);
        return results;
    }

    public static string ShowSaveFile(string title, string fileNameOrFilter, string initialDirectory, string defaultFilter, bool isXsvFileDialog, Window parent)
    {
        SetIsBusy(true);
        string result = FileDialog.ShowSaveFileDialog(title, fileNameOrFilter, initialDirectory, defaultFilter, isXsvFileDialog, parent);
        SetIsBusy(false);
        return result;
    }
}

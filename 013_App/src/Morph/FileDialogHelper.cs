/*
 * Wraps the shared folder, open and save file dialogs so that other code can check
 * IsFileDialogShown while one of them is on screen. Each method sets the flag, makes the blocking
 * call to FileSystemUtil, then clears the flag before returning the chosen path. The flag is
 * therefore true only for the length of that call.
 */
using System.Windows;
using Morph.CSContracts.Util;

namespace Morph
{
    internal static class FileDialogHelper
    {
        /// <summary>
        /// All three methods share this flag. It is a plain boolean, not a count.
        /// </summary>
        public static bool IsFileDialogShown { get; set; } = false;

        public static string ShowFolderBrowserDialog(string description, bool showNewFolderButton, string? initialPath)
        {
            IsFileDialogShown = true;
            string result = FileSystemUtil.ShowFolderBrowserDialog(description, showNewFolderButton, initialPath);
            IsFileDialogShown = false;
            return result; 
        }

        public static string? ShowOpenFileDialog(string title, string? defaultExt = null, string filter = "All files (*.*)|*.*", string? initialFilePath = null, bool checkFileExists = true, Window? owner = null)
        {
            IsFileDialogShown = true;
            string? result = FileSystemUtil.ShowOpenFileDialog(title, defaultExt, filter, initialFilePath, checkFileExists, owner);
            IsFileDialogShown = false;
            return result;
        }

        public static string? ShowSaveFileDialog(string title, string? defaultExt = null, string filter = "All files (*.*)|*.*", string? initialFileName = null, bool overwritePrompt = true, Window? owner = null)
        {
            IsFileDialogShown = true;
            string? result = FileSystemUtil.ShowSaveFileDialog(title, defaultExt, filter, initialFileName, overwritePrompt, owner);
            IsFileDialogShown = false;
            return result;
        }
    }
}

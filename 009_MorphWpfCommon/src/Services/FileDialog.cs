/*
 * Shows WPF's folder, open, multi-open and save dialogs and returns the chosen path or paths, or
 * null when the dialog is cancelled. Each method sets up the dialog and takes a starting folder
 * from the given path only when it exists on disk. It then pumps pending dispatcher work and shows
 * the dialog modally to the optional owner. The folder and open methods wrap all of this in a
 * catch that returns null; the save method guards only the ShowDialog call.
 */
namespace Morph.Wpf.Common.Services
{
    using Microsoft.Win32;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.IO;
    using System.Windows;

    public static class FileDialog
    {
        /// <summary>
        /// Filter string in the "description|pattern" form that the Filter property expects;
        /// further pairs are appended with more "|" separators.
        /// </summary>
        public const string FilterAllFiles = "All files (*.*)|*.*";

        public static string? ShowFolderBrowserDialog(string title, string initialPath, Window? owner = null)
        {
            try
            {
                OpenFolderDialog openFolderDialog = new OpenFolderDialog();
                openFolderDialog.Title = title;
                openFolderDialog.Multiselect = false;

                // A missing initialPath leaves the initial directory unset. An existing one gets a
                // trailing backslash unless it already ends with one.
                if (Directory.Exists(initialPath))
                {
                    openFolderDialog.InitialDirectory = StringUtil.AppendIfNotEndsWith(initialPath, @"\", false);
                }

                DispatcherUtils.DoEvents(); // Explorer CTL+D yaptıktan sonra nedense kendisini hemen gösterimiyor.

                bool? res = openFolderDialog.ShowDialog(owner);
                // Any result other than true becomes null.
                return res == true ? openFolderDialog.FolderName : null;
            }
            catch { }

            return null;
        }

        public static string? ShowOpenFileDialog(string title, string? defaultExt = null, string filter = FilterAllFiles, string? initialPath = null, bool checkFileExists = true, Window? owner = null)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = title;
                openFileDialog.DefaultExt = defaultExt;
                openFileDialog.Filter = filter;
                // With checkFileExists false, both the file and path checks are off, so a typed
                // name for a file that does not exist is returned as typed.
                openFileDialog.CheckFileExists = checkFileExists;
                openFileDialog.CheckPathExists = checkFileExists;

                // The first matching case sets the start folder: an existing file preselects its
                // name in its own folder, an existing folder opens there, and otherwise the parent
                // folder is used if it exists. For example, a missing C:\data\new.csv opens in
                // C:\data with no name preselected.
                if (!String.IsNullOrWhiteSpace(initialPath))
                {
                    if (File.Exists(initialPath))
                    {
                        openFileDialog.FileName = Path.GetFileName(initialPath);
                        openFileDialog.InitialDirectory = Path.GetDirectoryName(initialPath);
                    }
                    else if (Directory.Exists(initialPath))
                    {
                        openFileDialog.InitialDirectory = initialPath;
                    }
                    else
                    {
                        string? dir = Path.GetDirectoryName(initialPath);

                        if (Directory.Exists(dir))
                        {
                            openFileDialog.InitialDirectory = dir;
                        }
                    }
                }

                DispatcherUtils.DoEvents(); // Explorer CTL+D yaptıktan sonra nedense kendisini hemen gösterimiyor.

                bool? res = openFileDialog.ShowDialog(owner);
                return res == true ? openFileDialog.FileName : null;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Same setup as ShowOpenFileDialog but with multiple selection, returning every selected
        /// full path.
        /// </summary>
        public static string[]? ShowOpenFilesDialog(string title, string? defaultExt = null, string filter = FilterAllFiles, string? initialPath = null, bool checkFileExists = true, Window? owner = null)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = title;
                openFileDialog.DefaultExt = defaultExt;
                openFileDialog.Filter = filter;
                openFileDialog.CheckFileExists = checkFileExists;
                openFileDialog.CheckPathExists = checkFileExists;
                openFileDialog.Multiselect = true;

                if (!String.IsNullOrWhiteSpace(initialPath))
                {
                    if (File.Exists(initialPath))
                    {
                        openFileDialog.FileName = Path.GetFileName(initialPath);
                        openFileDialog.InitialDirectory = Path.GetDirectoryName(initialPath);
                    }
                    else if (Directory.Exists(initialPath))
                    {
                        openFileDialog.InitialDirectory = initialPath;
                    }
                    else
                    {
                        string? dir = Path.GetDirectoryName(initialPath);

                        if (Directory.Exists(dir))
                        {
                            openFileDialog.InitialDirectory = dir;
                        }
                    }
                }

                DispatcherUtils.DoEvents(); // Explorer CTL+D yaptıktan sonra nedense kendisini hemen gösterimiyor.

                bool? res = openFileDialog.ShowDialog(owner);
                return res == true ? openFileDialog.FileNames : null;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Setup runs outside the try block, so an exception there, such as from a malformed
        /// filter, reaches the caller instead of becoming null.
        /// </summary>
        public static string? ShowSaveFileDialog(string title, string? defaultExt = null, string filter = FilterAllFiles, string? initialFileName = null, bool overwritePrompt = true, Window? owner = null)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = title;
            saveFileDialog.DefaultExt = defaultExt;
            saveFileDialog.Filter = filter;
            // The whole initialFileName, folder included, is preset as the file name.
            saveFileDialog.FileName = initialFileName; // Default file name
            saveFileDialog.OverwritePrompt = overwritePrompt;

            if (!string.IsNullOrEmpty(initialFileName))
            {
                // A bare name such as report.pdf has an empty directory part, so no initial folder
                // is set and the dialog picks its own.
                string? dir = Path.GetDirectoryName(initialFileName);

                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    saveFileDialog.InitialDirectory = dir;
                }
            }

            DispatcherUtils.DoEvents(); // Explorer CTL+D yaptıktan sonra nedense kendisini hemen gösterimiyor.

            try
            {
                bool? res = saveFileDialog.ShowDialog(owner);
                return res == true ? saveFileDialog.FileName : null;
            }
            catch { }

            return null;
        }
    }
}

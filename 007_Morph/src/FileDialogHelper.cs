/*
 * Wraps the folder, open and save dialog calls of FileDialog so that the static IsFileDialogShown
 * flag is true while the call runs and false once it returns, letting other code check whether a
 * file dialog is up. Each wrapper passes its arguments on unchanged and returns the result as it
 * came back.
 */
using Morph.Wpf.Common.Services;
using System.Windows;
using System.Windows.Controls;

namespace Morph {
  /// <summary>
  /// Помощник показа диалоговых окон. Некоторые из оболочек делают невозможными
  /// использование фокуса локального потока для выделения окна по отношению к активному окну совсем.
  /// </summary>
  static class FileDialogHelper {

    /// <summary>
    /// Set just before and cleared just after each wrapped call; it is a plain bool shared by all
    /// four wrappers, not a count.
    /// </summary>
    public static bool IsFileDialogShown { get; set; } = false;

    public static string ShowFolderBrowserDialog(string description, string initialPath, Window owner) {
      IsFileDialogShown = true;
      var retVal = FileDialog.ShowFolderBrowserDialog(description, initialPath, owner);
      IsFileDialogShown = false;
      return retVal;
    }

    /// <summary>
    /// The default filter lists every file, in the description|pattern pairs that file dialog
    /// filters use.
    /// </summary>
    public static string ShowOpenFileDialog(string title, string defaultExt = null, string filter = "All files (*.*)|*.*",
        string initialPath = null, bool checkFileExists = true, Window owner = null) {
      IsFileDialogShown = true;
      var retVal = FileDialog.ShowOpenFileDialog(title, defaultExt, filter, initialPath, checkFileExists, owner);
      IsFileDialogShown = false;
      return retVal;
    }

    /// <summary>
    /// Same as the single-file variant but returns the array of chosen paths.
    /// </summary>
    public static string[] ShowOpenFilesDialog(string title, string defaultExt = null, string filter = "All files (*.*)|*.*",
      string initialPath = null, bool checkFileExists = true, Window owner = null) {

      IsFileDialogShown = true;
      var retVal = FileDialog.ShowOpenFilesDialog(title, defaultExt, filter, initialPath, checkFileExists, owner);
      IsFileDialogShown = false;
      return retVal;
    }

    public static string ShowSaveFileDialog(string title, string defaultExt = null, string filter = "All files (*.*)|*.*",
        string initialFileName = null, bool overwritePrompt = true, Window owner = null) {
      IsFileDialogShown = true;
      var retVal = FileDialog.ShowSaveFileDialog(title, defaultExt, filter, initialFileName, overwritePrompt, owner);
      IsFileDialogShown = false;
      return retVal;
    }
  }
}

#pragma warning disable

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;
using FileSystemActionHelper = Morph.Workflow.FileSystemActionHelper;
using Size = Morph.CSContracts.Configuration.Size;

static internal partial class FileDropHelper
{
    /// <summary>
    /// Only files directly in the folder are read, not subfolders. If reading fails, the error is
    /// logged and an empty list is passed on.
    /// </summary>
    static public ActionBase CreateActionFromFolder(string path, Project project, Module module, Window owner)
    {
        string[] files = new string[] {};

        try
        {
            files = Directory.GetFiles(path);
        }
        catch (Exception exception)
        {
            Loggers.App.Error(exception, @"Unable to read files from catalog path: {Path}", path);
        }

        return CreateActionFromPaths(files, path, true, project, module, owner);
    }

    static public ActionBase CreateActionFromFiles(string[] filePaths, Project project, Module module, Window owner)
    {
        return CreateActionFromPaths(filePaths, string.Empty, false, project, module, owner);
    }

    /// <summary>
    /// The import action of several files (dropped files, or the files of a dropped folder): the first kind in the
    /// order of the single-file drop (FileSystemActionHelper.OpenFileOrFolder) of which a file is among them takes all
    /// its files, by name, from the folder (a dropped folder, else the first file's folder); files of other kinds are
    /// left out. JSON has no import of several files: its first file is taken. No kind that imports gives no action.
    /// </summary>
    static private ActionBase CreateActionFromPaths(string[] filePaths, string folderPath, bool isFolder, Project project, Module module, Window owner)
    {
        if (filePaths.IsNullOrEmpty())
        {
            return null;
        }

        string currentPath = isFolder ? folderPath : Path.GetDirectoryName(filePaths[0]);
        string[] extensions = filePaths.Select(r => Path.GetExtension(r).ToLower()).Distinct().ToArray();

        ActionBase action = null;
        if (ContainsAnyExtension(extensions, new[] { ".csv", ".txt" }))
        {
            action = new ImportDelimitedTextAction(currentPath, GetFileNamesWithExtensions(filePaths, new[] { ".csv", ".txt" }), TextSeparatorType.Automatic);
        }
        else if (ContainsExtension(extensions, ".tsv"))
        {
            action = new ImportDelimitedTextAction(currentPath, GetFileNamesWithExtension(filePaths, ".tsv"), TextSeparatorType.Tab);
        }
        else if (ContainsExtension(extensions, ".ssv"))
        {
            action = new ImportDelimitedTextAction(currentPath, GetFileNamesWithExtension(filePaths, ".ssv"), TextSeparatorType.Semicolon);
        }
        else if (ContainsAnyExtension(extensions, new[] { ".xls", ".xlsx", ".xlsm" }))
        {
            action = new ImportExcelAction(currentPath, GetFileNamesWithExtensions(filePaths, new[] { ".xls", ".xlsx", ".xlsm" }));
        }
        else if (ContainsExtension(extensions, ".qvd"))
        {
            action = new ImportQlikViewAction(currentPath, GetFileNamesWithExtension(filePaths, ".qvd"));
        }
        else if (ContainsExtension(extensions, ".sas7bdat"))
        {
            action = new ImportSasAction(currentPath, GetFileNamesWithExtension(filePaths, ".sas7bdat"));
        }
        else if (ContainsExtension(extensions, ".xml"))
        {
            action = new ImportXmlAction(currentPath, GetFileNamesWithExtension(filePaths, ".xml"));
        }
        else if (ContainsExtension(extensions, ".json"))
        {
            action = new ImportJsonAction(GetFirstPath(currentPath, GetFileNamesWithExtension(filePaths, ".json")));
        }
        else if (ContainsExtension(extensions, ".sav"))
        {
            action = new ImportSpssAction(currentPath, GetFileNamesWithExtension(filePaths, ".sav"));
        }
        else if (ContainsExtension(extensions, ".parquet"))
        {
            action = new ImportApacheParquetAction(currentPath, GetFileNamesWithExtension(filePaths, ".parquet"));
        }

        if (action != null)
        {
            // As for one dropped file: the import's settings are filled from its first file.
            FileSystemActionHelper.TryInitialize(action, project, module, owner);
        }
        return action;
    }

    /// <summary>
    /// The extension is compared after lower-casing, so it must be given in lower case with its dot
    /// (".csv"). Only file names are returned, without directories.
    /// </summary>
    static private List<string> GetFileNamesWithExtension(IEnumerable<string> filePaths, string extension)
    {
        return ((from filePath in filePaths where Path.GetExtension(filePath).ToLower() == extension
                 select Path.GetFileName(filePath)) as IEnumerable<string>).ToList();
    }

    static private List<string> GetFileNamesWithExtensions(IEnumerable<string> filePaths, string[] extensions)
    {
        return ((from filePath in filePaths where Path.GetExtension(filePath).ToLower().IsOneOf(extensions)
                 select Path.GetFileName(filePath)) as IEnumerable<string>).ToList();
    }

    static private bool ContainsExtension(string[] filePaths, string extension)
    {
        return filePaths.Any(r => r == extension);
    }

    static private bool ContainsAnyExtension(string[] files, string[] extensions)
    {
        return files.Any(r => r.IsOneOf(extensions));
    }

    static private string GetFirstPath(string currentPath, List<string> items)
    {
        // This returns an empty string for a null or empty list. Otherwise it returns the first
        // name joined to currentPath.
        return items.IsListNullOrEmpty() ? string.Empty : Path.Combine(currentPath, items[0]);
    }

    static public void GetDragDropInfo(string[] paths, out string toolTip, out ImageSource image)
    {
        toolTip = null;
        image = null;

        var paths2 = new List<string>();

        for (int i = 0; i <= paths.Length - 1; i++)
        {
            // Shortcuts are replaced by their target paths before any extension is read.
            string resolvedPath = ShortcutHelper.ResolveShortcut(paths[i]);
            paths2.Add(resolvedPath);
        }

        var paths3 = paths2.Select(r => r.SafeGetExtension().ToLower()).Distinct();

        // Mixed types get only a warning tooltip and no image. Extensions are compared after
        // shortcuts are resolved, so a shortcut counts as the type of its target.
        if (paths3.Count() > 1)
        {
            toolTip = "Selected files have different file extensions";
            return;
        }

        // Every path is reduced to a single lower-cased extension first, so "a.CSV" and "b.csv"
        // count as one type and get the tooltip and image for ".csv".
        FileSystemActionHelper.GetFileDragDropInfoByExtension(paths3.First(), out toolTip, out image);
    }
}

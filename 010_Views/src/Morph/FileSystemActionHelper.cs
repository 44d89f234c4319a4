/*
 * Turns a dropped or opened path into an import action and pre-fills that action's settings by
 * probing the file. OpenFileOrFolder picks the action from the kind of path and its lower-cased
 * extension, then passes it to TryInitialize. TryInitialize detects encoding and separators, the
 * first worksheet, the first XML or JSON path, or, for dataset files, loads a sample analysis
 * view. The action and that view are returned together as a pair. The other methods serve drag and
 * drop: they pick the hint text and image for one or several files, and decide whether a set of
 * paths can be opened. Most of these checks are keyed on lower-cased file extensions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Json;
using Morph.DataDrivers.Util;
using Morph.DataDrivers.Xml;
using Morph.DataDrivers.Hibc;


namespace Morph
{
    internal static class FileSystemActionHelper
    {
        /// <summary>
        /// Returns the new action, or null when the extension is not handled, together with any
        /// sample view. A folder becomes a proposed folder import, while a file is matched by its
        /// extension.
        /// </summary>
        public static Tuple<ActionBase?, AnalysisView?> OpenFileOrFolder(string path, Project proj, Module module, Window owner)
        {
            bool isDirectoryPath = FileSystemUtil.IsDirectoryPath(path);
            ActionBase? newAction = null;

            // Try to open a folder first

            if (isDirectoryPath)
            {
                newAction = FileDropHelper.ProposeActionFoldersImport(path);
            }
            else
            {
                // A relative path is made absolute against the project's file path before it is
                // matched and stored in the action.
                path = PathResolver.AsAbsolutePath(path, proj.FilePath);

                // Lower-casing makes the match case-insensitive, so "Data.CSV" gives ".csv". An
                // extension with no case leaves newAction null, and the method returns (null,
                // null) without calling TryInitialize.
                string ext = Path.GetExtension(path).ToLower();

                switch (ext)
                {
                    case ".csv":
                    case ".txt":

                        // Files ending in .csv or .txt have no fixed delimiter, so the parsing
                        // options are detected from the content. If detection fails, the action is
                        // created with an unknown separator and keeps its own defaults.
                        // TryInitialize runs the same detection once more on the action's resolved
                        // input file.
                        if (DataDriversUtil.TryDetectParsingOptionsForDelimitedFile(
                                path, TextSeparatorType.Unknown, DecimalSeparator.Unknown, ThousandSeparator.Unknown,
                                TextSeparator.GetDefaultSingleCharSeparators(), out DefaultDelimitedParserArgs? args))
                        {
                            newAction = new ImportDelimitedTextAction(path, TextSeparatorType.Unknown)
                            {
                                Encoding = new TextEncoding(args.EncodingType),
                                Separator = new TextSeparator(args.Delimiter),
                                DecimalSeparator = args.DecimalSeparator,
                                ThousandSeparator = args.GroupSeparator,
                                SkipLines = new TypifiedNumber(args.SkipLines),
                                ColumnsDontHaveHeaders = args.ColumnsDontHaveHeaders
                            };
                        }
                        else
                        {
                            newAction = new ImportDelimitedTextAction(path, TextSeparatorType.Unknown);
                        }

                        break;

                    case ".tsv":

                        // For .tsv and .ssv the extension fixes the separator (tab or semicolon),
                        // so no detection is done here.
                        newAction = new ImportDelimitedTextAction(path, TextSeparatorType.Tab);

                        break;

                    case ".ssv":

                        newAction = new ImportDelimitedTextAction(path, TextSeparatorType.SemiColon);

                        break;

                    case ".qvx":

                        newAction = new ImportQlikViewAction(path);

                        break;

                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                        newAction = new ImportExcelAction(path);
                        break;

                    case ".sas7bdat":
                        newAction = new ImportSasAction(path);
                        break;

                    case ".xml":
                        newAction = new ImportXmlAction(path);
                        break;

                    case ".json":
                        newAction = new ImportJsonAction(path);
                        break;

                    case ".sav":
                        newAction = new ImportSpssAction(path);
                        break;

                    case ".hibc":
                        newAction = new ImportDatasetAction(path);
                        break;

                    case ".parquet":

                        newAction = new ImportApacheParquetAction(path);

                        break;
                }
            }

            AnalysisView? sampleRun = null;

            if (newAction != null)
            {
                // Action types that TryInitialize does not recognise, such as QlikView, SAS, SPSS
                // or Parquet imports, come back unchanged with a null view.
                sampleRun = TryInitialize(newAction, proj, module, owner);
            }

            return new Tuple<ActionBase?, AnalysisView?>(newAction, sampleRun);
        }

        /// <summary>
        /// Reads the first input file the action resolves against the project and the module
        /// parameters, and fills in defaults for the action types it knows. Only a dataset import
        /// can yield a non-null AnalysisView. The wait cursor is shown for the whole probe and is
        /// reset just before returning.
        /// </summary>
        public static AnalysisView? TryInitialize(ActionBase action, Project proj, Module module, Window owner)
        {

            Mouse.OverrideCursor = Cursors.Wait;


            AnalysisView? sampleRun = null;


            if (action is ImportDelimitedTextAction delimAction)
            {
                // When the input definition resolves to no file (null or empty), the action is
                // left as it was.
                string? inputFile = delimAction.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters);

                if (!string.IsNullOrEmpty(inputFile))
                {

                    // When detection succeeds, it overwrites encoding, separator, decimal and
                    // thousand separators, skipped lines and the header flag all at once. When it
                    // fails, only the encoding is probed, so the action's other settings stay as
                    // they were.
                    if (DataDriversUtil.TryDetectParsingOptionsForDelimitedFile(
                            inputFile, TextSeparatorType.Unknown, DecimalSeparator.Unknown, ThousandSeparator.Unknown,
                            TextSeparator.GetDefaultSingleCharSeparators(), out DefaultDelimitedParserArgs? args))
                    {
                        delimAction.Encoding = new TextEncoding(args.EncodingType);
                        delimAction.Separator = new TextSeparator(args.Delimiter);
                        delimAction.DecimalSeparator = args.DecimalSeparator;
                        delimAction.ThousandSeparator = args.GroupSeparator;
                        delimAction.SkipLines = new TypifiedNumber(args.SkipLines);
                        delimAction.ColumnsDontHaveHeaders = args.ColumnsDontHaveHeaders;
                    }
                    else
                    {
                        if (DataDriversUtil.TryGetEncoding(inputFile, out TextEncodingType enc))
                        {
                            delimAction.Encoding.EncodingType = enc;
                        }
                    }
                }
            }
            else if (action is ImportExcelAction excelAction)
            {
                string? inputFile = excelAction.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters);

                if (!string.IsNullOrEmpty(inputFile))
                {
                    try
                    {
                        // The workbook is opened only to list its sheets, and the using block
                        // releases it afterwards. Only the first sheet name is added. Any failure
                        // while opening or reading leaves the action with no worksheet added.
                        using (var excelFile = ExcelImportDriverFactory.OpenFile(inputFile, CancellationToken.None))
                        {
                            List<string> workSheetNames = excelFile.GetWorksheetNames(CancellationToken.None);
                            if (!workSheetNames.IsListNullOrEmpty())
                            {
                                excelAction.WorksheetNames.Add(workSheetNames[0]);
                            }
                        }
                    }
                    catch
                    {
                        // ignore Excel-related detection errors
                    }
                }
            }
            else if (action is ImportXmlAction xmlAction)
            {
                string? inputFile = xmlAction.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters);
                if (!string.IsNullOrEmpty(inputFile))
                {
                    try
                    {
                        // The file is read with DTD processing prohibited. The first path the
                        // document reports becomes the action's default path, and an empty list
                        // leaves the path unset.
                        List<string> paths = XmlDocument.ReadFile(inputFile, DtdProcessing.Prohibit).GetPaths();

                        if (!paths.IsListNullOrEmpty())
                        {
                            xmlAction.Path.Value = paths[0];
                        }
                    }
                    catch
                    {
                        // ignore any detection errors
                    }
                }
            }
            else if (action is ImportJsonAction jsonAction)
            {
                string? inputFile = jsonAction.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters);
                if (!string.IsNullOrEmpty(inputFile))
                {
                    try
                    {
                        // The JSON is parsed only when its encoding can be determined; otherwise
                        // the JSON path stays unset, just as it does on a read error.
                        if (DataDriversUtil.TryGetEncoding(inputFile, out TextEncodingType enc))
                        {
                            string[] jsonPaths = JsonDocument.ReadFile(inputFile, new TextEncoding(enc), CancellationToken.None)
                                .GetJsonPaths(CancellationToken.None);
                            if (!jsonPaths.IsListNullOrEmpty())
                            {
                                jsonAction.JsonPath.Value = jsonPaths[0];
                            }
                        }
                    }
                    catch
                    {
                        // ignore any detection errors
                    }
                }
            }
            else if (action is ImportDatasetAction hibcAction)
            {
                string? inputFile = hibcAction.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters);
                if (!string.IsNullOrEmpty(inputFile))
                {
                    try
                    {
                        // Dataset files give a ready analysis view as a sample. If loading fails,
                        // the error is shown over the owner window and null is returned, but
                        // OpenFileOrFolder still returns the action.
                        sampleRun = DatasetImportDriver.LoadAnalysisViewFromFile(inputFile, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        MessageDisplay.DisplayError(ex, MorphResources.HIBC_ERROR_LOADING_ANALYSIS_WINDOW, owner);
                    }
                }
            }

            Mouse.OverrideCursor = null;

            return sampleRun;
        }

        /// <summary>
        /// A single path gets its per-file hint and several paths get a combined hint. An empty
        /// array keeps the empty text and null image set above.
        /// </summary>
        public static void GetDragDropInfo(string[] files, out string text, out ImageSource? img)
        {
            text = string.Empty;
            img = null;

            if (files.Length == 1)
            {
                FileSystemActionHelper.GetFileDragDropInfo(files[0], out text, out img);
            }
            else if (files.Length > 1)
            {
                FileDropHelper.GetMultipleFilesDragDropInfo(files, out text, out img);
            }
        }

        public static void GetFileDragDropInfo(string fileName, out string text, out ImageSource? img)
        {
            // The shortcut is resolved first, so a shortcut to a folder shows the folder hint and
            // a shortcut to a file is judged by its target's extension.
            fileName = ShortcutHelper.ResolveShortcut(fileName);

            if (FileSystemUtil.IsDirectoryPath(fileName))
            {
                text = Localizer.Localize("Dragging folder$"); // do not localize $ sign!
                img = ImageResources.LoadImageFromAssembly("open.png"); // Do not use MorphResources here because it is an embedded resource!
                return;
            }

            GetFileDragDropInfoByExtension(Path.GetExtension(fileName).ToLower(), out text, out img);
        }

        /// <summary>
        /// An extension that matches no case leaves text and img null. For example, a single ".pdf"
        /// drop through GetDragDropInfo yields null text rather than an empty string.
        /// </summary>
        public static void GetFileDragDropInfoByExtension(string ext, out string text, out ImageSource? img)
        {
            text = null;
            img = null;

            switch (ext)
            {
                // Project and .qvw files get hints here even though OpenFileOrFolder builds no
                // action for either of them.
                case ".morph":

                    text = Localizer.Localize("Dragging project file$"); // do not localize $ sign!
                    img = ImageResources.LoadImageFromAssembly("project.png"); // Do not use MorphResources here because it is an embedded resource!

                    break;

                case ".qvw":

                    text = Localizer.Localize("Dragging Quickview$"); // do not localize $ sign!
                    img = ImageResources.LoadImageFromAssembly("open.png"); // Do not use MorphResources here because it is an embedded resource!

                    break;

                case ".csv":
                case ".tsv":
                case ".txt":
                case ".ssv":

                    text = Localizer.Localize("Dragging text file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenTextFile");
                    break;

                case ".qvx":
                    text = Localizer.Localize("Dragging QlikView file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenQlikView");
                    break;

                case ".xls":
                case ".xlsx":
                case ".xlsm":

                    text = Localizer.Localize("Dragging Excel file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenExcelFile");
                    break;

                case ".sas7bdat":

                    text = Localizer.Localize("Dragging SAS file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenSasFile");
                    break;

                case ".hibc":

                    text = Localizer.Localize("Dragging HIBC dataset file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenHibcFile");
                    break;

                case ".xml":

                    text = Localizer.Localize("Dragging XML dataset file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenXmlFile");
                    break;

                case ".json":

                    text = Localizer.Localize("Dragging JSON file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenJsonFile");
                    break;

                case ".sav":

                    text = Localizer.Localize("Dragging SPSS file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenSpssFile");
                    break;

                case ".parquet":

                    text = Localizer.Localize("Dragging Apache Parquet file$"); // do not localize $ sign!
                    img = Global.GetActionImageSource("OpenParquet");
                    break;
            }
        }

        /// <summary>
        /// Checks if a file can be opened on the Morph Client with a double-click on its icon in Windows Explorer
        /// </summary>
        /// <param name="fileName">The file name to check (including the file path)</param>
        /// <returns>true if the file can be opened in Morph</returns>
        public static bool CanFileBeOpened(string fileName)
        {
            // A name without an extension gives an empty extension, which matches none of the
            // entries and so returns false.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // This list has to match the extensions recognised by the drag-and-drop hints.
            return
                Path.GetExtension(fileName).ToLower().IsOneOf(
                    ".morph",
                    ".qvw",
                    ".csv",
                    ".tsv",
                    ".txt",
                    ".ssv",
                    ".qvx",
                    ".xls",
                    ".xlsx",
                    ".xlsm",
                    ".sas7bdat",
                    ".xml",
                    ".json",
                    ".sav",
                    ".hibc",
                    ".parquet");
        }

        /// <summary>
        /// Checks if a folder or a file can be opened on the Morph Client with a double-click on its icon in Windows Explorer
        /// </summary>
        /// <param name="fileNames">The names of all files possible including the full path path</param>
        /// <returns>true if the folder or file can be opened in Morph</returns>
        public static bool CanFolderOrFilesBeOpened(string[] fileNames)
        {
            // A single path may be a folder. With several paths, every one must be a file with a
            // listed extension, so one folder in a multi-selection rejects the whole set. An empty
            // array skips the loop and returns true.
            if (fileNames.Length == 1)
            {
                string fileName = ShortcutHelper.ResolveShortcut(fileNames[0]);

                if (!FileSystemUtil.IsDirectoryPath(fileName) && !CanFileBeOpened(fileName))
                {
                    return false;
                }
            }
            else
            {
                for (int i = 0; i <= fileNames.Length - 1; i++)
                {
                    string fileName = ShortcutHelper.ResolveShortcut(fileNames[i]);

                    if (!CanFileBeOpened(fileName))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool IsProjectFile(string fileName)
        {
            // The comparison ignores case, so "Plan.MORPH" counts as a project file. Unlike the
            // drop checks, shortcuts are not resolved here.
            return StringUtil.AreStringsEqualCaseInsensitive(Path.GetExtension(fileName), ".morph");
        }

        public static bool IsImageFile(string fileName)
        {
            // Null or empty names are not images. Otherwise only the four listed raster extensions
            // count, compared case-insensitively.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            return
                Path.GetExtension(fileName).ToLower().IsOneOf(
                    ".jpg",
                    ".jpeg",
                    ".png",
                    ".bmp");
        }
    }
}

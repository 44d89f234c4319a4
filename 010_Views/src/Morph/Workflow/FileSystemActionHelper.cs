/*
 * Turns a file or folder dropped on the workflow into a new action, fills in its settings by
 * reading the file, and supplies the label and icon shown while the drag is in progress.
 * OpenFileOrFolder chooses the action from whether the path is a folder and, for files, from the
 * lowercased extension. It then hands the action to TryInitialize, which resolves the stored path
 * and reads the file to preselect settings. GetDragDropInfo and its helpers map the same
 * extensions to a caption and image. CanFolderOrFilesBeOpened decides whether a drop is accepted
 * at all. The only shared state is Mouse.OverrideCursor, which TryInitialize sets and clears.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Json;
using Morph.DataDrivers.Util;
using Morph.DataDrivers.Xml;
using Morph.Engine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Views;

#pragma warning disable 168  // 'variable' is declared but never used
#pragma warning disable 219  // assigned but its value is never used
#pragma warning disable 414  // private field assigned but not used


namespace Morph.Workflow;


/// <summary>
/// Creates and describes the actions for files and folders that are dropped onto the workflow.
/// </summary>
internal static partial class FileSystemActionHelper
{

    /// <summary>
    /// Detects if it's a folder or a filename, and if it's a filename, then it tries to figure out which driver used to open it.
    /// Contains business logic.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="proj"></param>
    /// <param name="module"></param>
    /// <param name="owner"></param>
    /// <returns>actionToAdd and analysisView</returns>
    public static Tuple<ActionBase, AnalysisView, bool> OpenFileOrFolder(string path, Project proj, Module module, Window owner)
    {
        // Returned as the third tuple item, so the caller can tell whether to link the new action
        // by hand. The Python and zip cases turn it off; every other case, and a null action,
        // leaves it true.
        bool createManualLink = true;
        DefaultDelimitedParserArgs parserDetectedSettings = new DefaultDelimitedParserArgs();
        // Folders skip relativizing and extension matching entirely and are handled by
        // FileDropHelper.
        bool isDirectory = FileSystemUtil.IsDirectoryPath(path);

        ActionBase actionToAdd = null;
        if (isDirectory == true)
        {
            actionToAdd = FileDropHelper.CreateActionFromFolder(path, proj, module, owner);
        }
        else
        {
            // The action stores a path relative to the project file where one can be made.
            // TryInitialize later resolves it back through InputFileDefinition, so detection there
            // reads the real file.
            path = PathRelativizer.TryGetRelativePath(path, proj.FilePath);

            // It's a file then.
            string extension = FileSystemUtil.SafeGetExtension(path).ToLower();
            // An extension that matches no case and is not the dataset extension leaves
            // actionToAdd null. The method then returns (null, null, true).
            switch (extension)
            {
                case ".csv":
                case ".txt":
                    // Detection is tried with automatic separator, dot decimal and comma grouping
                    // as starting guesses. On success, every detected setting is copied onto the
                    // new action. TryInitialize runs the same detection again on the resolved path
                    // and overwrites these values.
                    if (DataDriversUtil.TryDetectParsingOptionsForDelimitedFile(path, TextSeparatorType.Automatic, DecimalSeparator.Dot, ThousandSeparator.Comma, TextSeparator.GetDefaultSingleCharSeparators(), out parserDetectedSettings) == true)
                    {
                        actionToAdd = new ImportDelimitedTextAction(path, TextSeparatorType.Automatic)
                        {
                            Encoding = new TextEncoding(parserDetectedSettings.EncodingType),
                            Separator = new TextSeparator(parserDetectedSettings.Delimiter),
                            DecimalSeparator = parserDetectedSettings.DecimalSeparator,
                            ThousandSeparator = parserDetectedSettings.GroupSeparator,
                            SkipLines = new TypifiedNumber(parserDetectedSettings.SkipLines),
                            ColumnsDontHaveHeaders = parserDetectedSettings.ColumnsDontHaveHeaders,
                        };
                    }
                    else
                    {
                        // If detection fails, the action keeps its constructor defaults with
                        // automatic separator choice.
                        actionToAdd = new ImportDelimitedTextAction(path, TextSeparatorType.Automatic);
                    }
                    break;
                case ".tsv":
                    // A .tsv or .ssv file gets a fixed tab or semicolon separator and no detection
                    // here. TryInitialize still runs automatic detection on it, because it handles
                    // every ImportDelimitedTextAction the same way.
                    actionToAdd = new ImportDelimitedTextAction(path, TextSeparatorType.Tab);
                    break;
                case ".ssv":
                    actionToAdd = new ImportDelimitedTextAction(path, TextSeparatorType.Semicolon);
                    break;
                case ".xls":
                case ".xlsx":
                case ".xlsm":
                    actionToAdd = new ImportExcelAction(path);
                    break;
                case ".qvd":
                    actionToAdd = new ImportQlikViewAction(path);
                    break;
                case ".sas7bdat":
                    actionToAdd = new ImportSasAction(path);
                    break;
                case ".xml":
                    actionToAdd = new ImportXmlAction(path);
                    break;
                case ".json":
                    actionToAdd = new ImportJsonAction(path);
                    break;
                case ".sav":
                    actionToAdd = new ImportSpssAction(path);
                    break;
                case ".parquet":
                    actionToAdd = new ImportApacheParquetAction(path);
                    break;
                case ".py":
                    actionToAdd = new CallPythonAction(path);
                    createManualLink = false;
                    break;
                case ".zip":
                    // The file becomes the input of an Unzip file command rather than an import,
                    // so no schema is read for it later.
                    actionToAdd = new FileCommandAction
                    {
                        CommandType = FileCommandType.Unzip,
                        CommandUnzip = { FilePath = { Value = path } },
                    };
                    createManualLink = false;
                    break;
                default:
                    // The dataset extension is compared against the lowercased extension, so the
                    // match depends on how that constant is cased.
                    if (extension == DatasetFileExtension)
                    {
                        actionToAdd = new ImportDatasetAction(path);
                    }
                    break;
            }
        }

        AnalysisView analysisView = null;
        if (actionToAdd != null)
        {
            // Only a created action is initialized. The analysis view is non-null only for a
            // dataset import that loaded successfully.
            analysisView = TryInitialize(actionToAdd, proj, module, owner);
        }

        return Tuple.Create(actionToAdd, analysisView, createManualLink);
    }

    /// <summary>
    /// Some Import actions should have their properties filled out when they are dragged and dropped onto the workflow pane.
    /// </summary>
    /// <param name="action"></param>
    /// <param name="proj"></param>
    /// <param name="module"></param>
    /// <param name="owner"></param>
    /// <returns></returns>
    public static AnalysisView TryInitialize(ActionBase action, Project proj, Module module, Window owner)
    {
        // // This also initializes an Excel or XML import when adding it to dynamically, so the user doesn't have to open it in designer before having a schema.
        AnalysisView analysisView = null;
        // The wait cursor covers the file reads below. It is cleared once the chain of type checks
        // finishes.
        Mouse.OverrideCursor = Cursors.Wait;

        // Delimited Import: Auto detect text encoding, delimiter
        //  All these things have to happen here because the Action Add action here already has to have the right columns shown.
        if (action is ImportDelimitedTextAction importText)
        {
            // Resolves the action's stored, possibly relative, path against the project and module
            // parameters. A null or empty result skips all reading.
            string rawPath = importText.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters, null);
            if (string.IsNullOrEmpty(rawPath) == false)
            {
                // Detection fills in the encoding, separator, decimal and grouping symbols,
                // skipped lines and the header flag in one step.
                if (DataDriversUtil.TryDetectParsingOptionsForDelimitedFile(rawPath, TextSeparatorType.Automatic, DecimalSeparator.Dot, ThousandSeparator.Comma, TextSeparator.GetDefaultSingleCharSeparators(), out DefaultDelimitedParserArgs parserParameters) == true)
                {
                    importText.Encoding = new TextEncoding(parserParameters.EncodingType);
                    importText.Separator = new TextSeparator(parserParameters.Delimiter);
                    importText.DecimalSeparator = parserParameters.DecimalSeparator;
                    importText.ThousandSeparator = parserParameters.GroupSeparator;
                    importText.SkipLines = new TypifiedNumber(parserParameters.SkipLines);
                    importText.ColumnsDontHaveHeaders = parserParameters.ColumnsDontHaveHeaders;
                }
                else if (DataDriversUtil.TryGetEncoding(rawPath, out TextEncodingType encodingType) == true)
                {
                    // When full detection fails, only the encoding is kept if it can be found. The
                    // separator and the other settings stay unchanged.
                    importText.Encoding.EncodingType = encodingType;
                }
            }
        }
        else if (action is ImportExcelAction importExcel)
        {
            // Excel Import: Select first found worksheet name.
            string rawPath = importExcel.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters, null);
            if (string.IsNullOrEmpty(rawPath) == false)
            {
                try
                {
                    // The driver is disposed by the using block even when listing worksheets
                    // throws. The catch below then swallows the error and no worksheet gets
                    // selected.
                    using (ExcelImportDriver importDriver = ExcelImportDriverFactory.OpenFile(rawPath, CancellationToken.None))
                    {
                        List<string> worksheetNames = importDriver.GetWorksheetNames(CancellationToken.None);
                        if (CollectionUtil.IsListNullOrEmpty(worksheetNames) == false)
                        {
                            // Only the first worksheet name is added. For a workbook with sheets
                            // "Data" and "Notes", just "Data" is selected.
                            importExcel.WorksheetNames.Add(worksheetNames[0]);
                        }
                    }
                }
                catch
                {
                }
            }
        }
        else if (action is ImportXmlAction importXml)
        {
            // XML Import: Select the first found XPath.
            string rawPath = importXml.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters, null);
            if (string.IsNullOrEmpty(rawPath) == false)
            {
                try
                {
                    // DtdProcessing.Prohibit makes the XML reader reject documents that contain a
                    // DTD. That error is swallowed, so such files get no preselected path.
                    List<string> pathNames = Morph.DataDrivers.Xml.XmlDocument.ReadFile(rawPath, DtdProcessing.Prohibit).GetPaths();
                    if (CollectionUtil.IsListNullOrEmpty(pathNames) == false)
                    {
                        // The first path reported by GetPaths becomes the import path. An empty
                        // list leaves the path untouched.
                        importXml.Path.Value = pathNames[0];
                    }
                }
                catch
                {
                }
            }
        }
        else if (action is ImportJsonAction importJson)
        {
            // JSON Import: Select the first found json path.
            string rawPath = importJson.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters, null);
            if (string.IsNullOrEmpty(rawPath) == false)
            {
                try
                {
                    // The encoding must be detected before the JSON is parsed. If detection fails,
                    // no JSON path is set and no error is raised.
                    if (DataDriversUtil.TryGetEncoding(rawPath, out TextEncodingType encodingType) == true)
                    {
                        var pathNames = JsonDocument.ReadFile(rawPath, new TextEncoding(encodingType), CancellationToken.None).GetJsonPaths(CancellationToken.None);
                        if (CollectionUtil.IsListNullOrEmpty(pathNames) == false)
                        {
                            // Only the first JSON path is preselected.
                            importJson.JsonPath.Value = pathNames[0];
                        }
                    }
                }
                catch
                {
                }
            }
        }
        else if (action is ImportDatasetAction importDataset)
        {
            string rawPath = importDataset.InputFileDefinition.SafeGetFirstFile(proj, module.Parameters, null);
            if (string.IsNullOrEmpty(rawPath) == false)
            {
                try
                {
                    // Only this branch produces an analysis view, loaded straight from the dataset
                    // file.
                    analysisView = DatasetImportDriver.LoadAnalysisViewFromFile(rawPath, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    // Unlike the other branches, a load failure here is reported to the user in a
                    // dialog owned by the window passed in, rather than silently ignored.
                    ExceptionDialog.ShowException(ex, "Unable to load file '{0}' because '{1}'.", owner);
                }
            }
        }

        // Clears the wait cursor for every branch that returns normally, including those whose
        // errors were caught above.
        Mouse.OverrideCursor = null;
        return analysisView;
    }

    /// <summary>
    /// Depending on what files are dropped, we may choose to make a bulk import instead.
    /// </summary>
    /// <param name="files"></param>
    /// <param name="text"></param>
    /// <param name="img"></param>
    public static void GetDragDropInfo(string[] files, out string text, out ImageSource img)
    {
        // These defaults stand when the array is empty: no text and no image.
        text = string.Empty;
        img = null;

        if (files.Length == 1)
        {
            // A single entry gets information for that one file or folder. Two or more go to
            // FileDropHelper, which describes a bulk import instead.
            FileSystemActionHelper.GetFileDragDropInfo(files[0], out text, out img);
        }
        else if (files.Length > 1)
        {
            FileDropHelper.GetDragDropInfo(files, out text, out img);
        }
    }

    /// <summary>
    /// Based on the file extension, the Morph import action related to the file is deduced, and an info tipe to the user is shown.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static void GetFileDragDropInfo(string fileName, out string text, out ImageSource img)
    {
        // The shortcut is resolved first, so dropping a shortcut shows the caption for its target
        // rather than for the shortcut file.
        fileName = ShortcutHelper.ResolveShortcut(fileName);
        if (FileSystemUtil.IsDirectoryPath(fileName) == true)
        {
            text = Localizer.Localize("Display file system folder");
            img = ResourceLoader.GetImage("Morph.DesignerControls.Graphics.Actions.ShellFolder.png");
        }
        else
        {
            // The extension is lowercased before matching, so "Report.XLSX" is treated as ".xlsx".
            GetFileDragDropInfoByExtension(FileSystemUtil.SafeGetExtension(fileName).ToLower(), out text, out img);
        }
    }

    /// <summary>
    /// Based on the file extension, the Morph import action related to the file is deduced, and an info tipe to the user is shown.
    /// </summary>
    /// <param name="ext"></param>
    /// <param name="text"></param>
    /// <param name="img"></param>
    public static void GetFileDragDropInfoByExtension(string ext, out string text, out ImageSource img)
    {
        // An unrecognized extension returns null for both text and image, unlike the empty string
        // that GetDragDropInfo starts with.
        text = null;
        img = null;
        switch (ext)
        {
            // All four delimited extensions share one caption, even though OpenFileOrFolder gives
            // .tsv and .ssv a fixed separator.
            case ".txt":
            case ".csv":
            case ".ssv":
            case ".tsv":
                text = Localizer.Localize("Import delimited text");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportDelimitedText.png");
                break;
            case ".qvd":
                text = Localizer.Localize("Import QlikView file");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportQlikView.png");
                break;
            case ".xlsx":
            case ".xlsm":
            case ".xls":
                text = Localizer.Localize("Import Microsoft Excel File");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportMicrosoftExcel.png");
                break;
            case ".sas7bdat":
                text = Localizer.Localize("Import SAS file");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportSas.png");
                break;
            case ".xml":
                text = Localizer.Localize("Import XML");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportXml.png");
                break;
            case ".json":
                text = Localizer.Localize("Import JSON");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportJson.png");
                break;
            case ".parquet":
                text = Localizer.Localize("Import Apache Parquet");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportApacheParquet.png");
                break;
            case ".py":
                text = Localizer.Localize("Call Python script");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.PythonScript.png");
                break;
            case ".zip":
                // The caption comes from a resource lookup by numeric id and is then localized.
                text = Localizer.Localize(ResourceStrings.ResolveString(548425893));
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.PythonScript.png");
                break;
            case ".sav":
                text = Localizer.Localize("Import SPSS File");
                img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportSpss.png");
                break;
            default:
                // Project, module and dataset extensions are not compile-time constants, so they
                // are checked here with if/else instead of case labels.
                if (ext == ProjectFileExtension)
                {
                    // Both the caption and the image resource name come from resource lookups by
                    // numeric id.
                    text = Localizer.Localize(ResourceStrings.ResolveString(548475276));
                    img = ResourceLoader.GetImage(ResourceStrings.ResolveString(548497298));
                }
                else if (ext == ModuleFileExtension)
                {
                    text = Localizer.Localize("Open module");
                    img = ResourceLoader.GetImage("Morph.DesignerControls.Graphics.Actions.Module.png");
                }
                else if (ext == DatasetFileExtension)
                {
                    text = Localizer.Localize("Import .NET Dataset");
                    img = Global.GetActionImageSource("Morph.DesignerControls.Graphics.Actions.ImportDataset.png");
                }
                break;
        }
    }

    /// <summary>
    /// Can the list of files be imported using Morph import actions?
    /// </summary>
    /// <param name="fileNames"></param>
    /// <returns></returns>
    public static bool CanFolderOrFilesBeOpened(string[] fileNames)
    {
        // A single entry may be a folder, which is accepted without further checks. A single file
        // must pass CanFileBeOpened.
        if (fileNames.Length == 1)
        {
            string fileName = ShortcutHelper.ResolveShortcut(fileNames[0]);
            if (FileSystemUtil.IsDirectoryPath(fileName) == false)
            {
                if (FileSystemActionHelper.CanFileBeOpened(fileName) == false)
                {
                    // One unsupported file rejects the whole drop.
                    return false;
                }
            }
        }
        else
        {
            // All must be files, or shortcuts to files, with extensions we can handle.
            for (int i = 0; i < fileNames.Length; i++)
            {
                // Each entry is resolved through its shortcut before the check, and the loop stops
                // at the first rejection.
                string fileName = ShortcutHelper.ResolveShortcut(fileNames[i]);
                if (FileSystemActionHelper.CanFileBeOpened(fileName) == false)
                {
                    return false;
                }
            }
        }
        // An empty array reaches here through the loop branch and is accepted.
        return true;
    }

    /// <summary>
    /// Is it an image file like .png, .jpg, etc?
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static bool IsImageFile(string fileName)
    {
        // A null or empty name is never an image, and returning here keeps it from reaching the
        // extension lookup.
        if (string.IsNullOrEmpty(fileName) == true)
        {
            return false;
        }

        // Lowercasing makes the check case-insensitive. For example, "Photo.JPG" yields ".jpg" and
        // returns true.
        string ext = FileSystemUtil.SafeGetExtension(fileName).ToLower();
        // Only these five extensions count. ".gif" and ".tiff" return false.
        return ext.IsOneOf(new object[] { ".png", ".jpg", ".jpeg", ".bmp", ".tif" });
    }
}

/*
 * Runs file-import actions by wrapping each format's driver in a FileImporter delegate and passing
 * it to DoImport. DoImport resolves the input files, runs them through a FilesImporter and
 * collects warnings. Each format's Import overload builds driver options from the action, usually
 * with the connection's scripts directory, and the wrapping lambda captures the evaluation context
 * and its cancellation token. Before RunImport, DoImport subscribes a handler from
 * processFileResult: each successful file may raise the connection's dataset counter and add
 * warnings, and an error is thrown again. Helpers also block on F# async work to open a server
 * session and load a dataset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;

using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.MultipleFilesImporter;
using Morph.DataDrivers.Common.ProtoDataset;

using Morph.DataDrivers.Spss;
using Morph.DataDrivers.Csv;
using Morph.DataDrivers.Text;
using Morph.DataDrivers.Xml;
using Morph.DataDrivers.Json;
using Morph.DataDrivers.Excel;
using Morph.DataDrivers.FileSplitter;
using Morph.DataDrivers.Qvd;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.Hibc;

using Morph.Engine.Types;

namespace Morph.Engine
{
    internal static partial class ImportFile
    {
        internal static ActionResult DoImport(EvaluationContext context, 
            ActionBase action, FileImporter fileImporter)
        {
            // Only actions that implement IActionWithInputFile are accepted; any other action
            // throws ArgumentException before files are resolved or cancellation is checked.
            var inFileDef = action is IActionWithInputFile a 
                ? a.InputFileDefinition 
                : throw new ArgumentException(
                    "Incorrect action",
                    nameof(action));

            // Cancellation is checked before resolving files, so a cancelled run does not look up
            // any files.
            context.CancellationToken.ThrowIfCancellationRequested();

            // The action's first input is cast explicitly to MetaDataset, so a non-null input of
            // another type throws InvalidCastException here.
            var filesToImport = inFileDef.GetFiles(
                mcConnection: context.Connection.MorphConnection,
                scriptsDir: context.Connection.ScriptsDir,
                inputDataset: (MetaDataset)action.FirstInput);

            // Every mode other than OneFile counts as multi-file; the handler uses this flag for
            // error messages, warning prefixes and the dataset counter.
            var isMultipleFilesMode = 
                inFileDef.Mode != InputFileDefinitionMode.OneFile;

            // An empty match fails only in multi-file mode; in OneFile mode an empty list goes on
            // to RunImport.
            if (isMultipleFilesMode && filesToImport.Count == 0)
            {
                throw new Exception(
                    "No one file matched with specified mask.");
            }

            var importer = new FilesImporter(
                inFileDef.IncludeFilePaths, false);

            // The handler below fills this list, so it must exist before the subscription captures
            // it.
            var importWarnings = new List<string>();

            // The handler must be attached before RunImport; otherwise results raised during the
            // import would not add warnings, update the counter or throw per-file errors.
            importer.FileProcessed +=
                processFileResult(
                    isMultipleFilesMode, 
                    context, importWarnings);

            var dataset1 = importer.RunImport(
                filesToImport, 
                fileImporter,
                context.CancellationToken);

            // The string warnings gathered by the handler become the result's warnings, the
            // Warning array is empty and the last argument is null.
            return new ActionResult(action.NewFields(dataset1), importWarnings.ToArray(), new Warning[] {}, null);
        }

        /// <summary>
        /// Adapts a synchronous path-to-fields function to the FileImporter delegate. importContext
        /// is ignored, so these drivers get neither progress callbacks nor the count of rows
        /// already imported, and the task is already complete when returned.
        /// </summary>
        internal static FileImporter CreateFileImporter(
            Func<string, Field[]> importFunc)
        {
            FileImporter fileImporter =
                (path, importContext) => Task.FromResult(
                    new ImportResult(importFunc(path)));

            return fileImporter;
        }

        /// <summary>
        /// Delimited text is the only format here that forwards row progress to the import context
        /// and passes RowsAlreadyImported into LoadDataset.
        /// </summary>
        internal static Task<ImportResult> Import(
            EvaluationContext context,
            DelimitedTextImportDriverOptions options,
            string path, ImportContext importContext)
        {
            var driver = new DelimitedTextImportDriver(
                path, options, context.CancellationToken);

            // Attached before LoadDataset so that progress from the whole load reaches
            // importContext.
            driver.RowsProcessed += (sender, e) => importContext.OnRowsProcessed(e);

            // LoadDataset runs synchronously on the calling thread; Task.FromResult only wraps the
            // finished result.
            return Task.FromResult(
                driver.LoadDataset(importContext.RowsAlreadyImported));
        }

        internal static ActionResult Import(
            EvaluationContext context,
            ImportDelimitedTextAction action)
        {
            // Options are built once per action and shared by every file the lambda is called for.
            var options =
                new DelimitedTextImportDriverOptions(
                    action, context.Connection.ScriptsDir);

            FileImporter fileImporter =
                    (path, importContext) =>
                        ImportFile.Import(context,
                                options, path, importContext);

            return DoImport(context, action, fileImporter);
        }

        internal static Task<ImportResult> Import(
            EvaluationContext context,
            FixedWidthTextImportDriverOptions options,
            string path, ImportContext importContext)
        {
            // Same as delimited text, except that RowsProcessed is not forwarded, so no progress
            // is reported for fixed-width files.
            var driver = new FixedWidthTextImportDriver(
                path, options, context.CancellationToken);

            return Task.FromResult(
                driver.LoadDataset(importContext.RowsAlreadyImported));
        }

        internal static ActionResult Import(
            EvaluationContext context,
            ImportFixedWidthTextAction action)
        {
            var options =
                new FixedWidthTextImportDriverOptions(
                    action, context.Connection.ScriptsDir);

            FileImporter fileImporter =
                    (path, importContext) => 
                        ImportFile.Import(context,
                                options, path, importContext);

            return DoImport(context, action, fileImporter);
        }

        internal static Task<ImportResult> Import(
            EvaluationContext context,
            PlainTextImportDriverOptions options,
            string path, ImportContext importContext)
        {
            // The cancellation token is given to LoadDataset rather than to the constructor, and
            // importContext is not used.
            var driver = new PlainTextImportDriver(path, options);

            return Task.FromResult(driver.LoadDataset(context.CancellationToken));
        }

        internal static ActionResult Import(
            EvaluationContext context, ImportPlainTextAction action)
        {
            var options = new PlainTextImportDriverOptions(action);

            FileImporter fileImporter =
                (path, importContext) =>
                    ImportFile.Import(context,
                            options, path, importContext);

            return DoImport(context, action, fileImporter);
        }

        internal static ActionResult Import(
            EvaluationContext context, ImportExcelAction action)
        {
            // Each file and its import context go to the Excel overload with the same action; one
            // Excel file may yield several datasets, which the handler counts.
            FileImporter fileImporter =
                (path, importContext) =>
                    ImportFile.Import(context, action, path, importContext);

            return DoImport(context, action, fileImporter);
        }

        internal static Task<ImportResult> Import(
            EvaluationContext context,
            ImportXmlAction action,
            string path, ImportContext importContext)
        {
            // Unlike delimited and fixed-width text, the options are rebuilt for every file
            // because they are created inside the per-file call.
            var options =
                new XmlImportDriverOptions(action, ScriptsDir: context.Connection.ScriptsDir);
            
            var driver = new XmlImportDriver(
                    options: options, 
                    cancellationToken: context.CancellationToken);

            return Task.FromResult(
                driver.ImportFromFile(path: path));
        }

        internal static ActionResult Import(
            EvaluationContext context, ImportXmlAction action)
        {
            FileImporter fileImporter =
                (path, importContext) =>
                    ImportFile.Import(context,
                            action, path, importContext);

            return DoImport(context, action, fileImporter);
        }

        internal static Task<ImportResult> Import(
            EvaluationContext context,
            ImportJsonAction action,
            string path, ImportContext importContext)
        {
            var options =
                new JsonImportDriverOptions(action, ScriptsDir: context.Connection.ScriptsDir);

            var driver = new JsonImportDriver(
                    options: options,
                    cancellationToken: context.CancellationToken);

            // The file encoding comes from the action and is converted with ToEncoding before the
            // load.
            return Task.FromResult(
                driver.ImportFromFile(
                    path: path,
                    encoding: action.Encoding.ToEncoding(false)));
        }

        internal static ActionResult Import(
            EvaluationContext context, ImportJsonAction action)
        {
            FileImporter fileImporter =
                (path, importContext) =>
                    ImportFile.Import(context,
                            action, path, importContext);

            return DoImport(context, action, fileImporter);
        }

        internal static ActionResult Import(
            EvaluationContext context,
            ImportQlikViewAction action)
        {
            Func<string, Field[]> importFunc =
                path =>
                {
                    var driver = new QvdImportDriver(
                        path: path, 
                        cancellationToken: context.CancellationToken);

                    // An empty array is passed when LoadAllColumns is set; otherwise the named
                    // columns are copied into an array.
                    var columnsToLoad =
                        action.LoadAllColumns
                            ? new string[0]
                            : action.ColumnNames.ToArray();

                    return driver.LoadDataset(columnsToLoad);
                };

            return DoImport(context, action, CreateFileImporter(importFunc));
        }

        internal static ActionResult Import(
            EvaluationContext context,
            ImportSasAction action)
        {
            // The overload Import(action, token) returns the path-to-fields function directly,
            // which CreateFileImporter then wraps.
            return DoImport(
                context, action, CreateFileImporter(
                    Import(action, context.CancellationToken)));
        }

        internal static ActionResult Import(
            EvaluationContext context,
            ImportSpssAction action)
        {
            Func<string, Field[]> importFunc =
                path =>
                {
                    var driver = new SpssImportDriver(
                            path: path, 
                            useValueLabels: action.UseValueLabels, 
                            cancellationToken: context.CancellationToken);

                    return driver.LoadDataset();
                };

            return DoImport(context, action, CreateFileImporter(importFunc));
        }

        /// <summary>
        /// File splitting bypasses DoImport, so no FileProcessed handler runs: no warnings are
        /// gathered and the dataset counter is not updated.
        /// </summary>
        internal static Field[] Import(
            EvaluationContext context,
            FileSplitterAction action)
        {
            var driver = new FileSplitterDriver(
                action, 
                context.Connection.MorphConnection, 
                context.Connection.ScriptsDir, 
                context.CancellationToken);

            return driver.Split().Fields;
        }

        /// <summary>
        /// Blocks the caller until the server load finishes; RunSynchronously gets no timeout and
        /// no cancellation token, so it cannot be cut short from here.
        /// </summary>
        internal static DatasetImportResult Import(
            DatasetImportDriver driver, 
            MorphServerConnection connection, string path)
        {
            var handle = driver.LoadDatasetFromServerAsync(connection, path, false);
            return FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(handle), 
                timeout: null, cancellationToken: null);
        }

        /// <summary>
        /// The token reaches OpenSessionAsync itself, but RunSynchronously waits without a timeout
        /// or token of its own.
        /// </summary>
        internal static MorphServerConnection Connect(
            CancellationToken token, 
            MorphServerDataConnector connector)
        {
            var handle = MorphServerAuthenticationBroker.OpenSessionAsync(
                connector: connector, token: token);

            return FSharpAsync.RunSynchronously(FSharpAsync.AwaitTask(
                handle), timeout: null, cancellationToken: null);
        }

        internal static ActionResult Import(
            EvaluationContext context, ImportDatasetAction action)
        {
            var at = context.CancellationToken;

            // An empty array is passed when all columns are wanted; otherwise the chosen names are
            // copied.
            var columnsToLoad =
                action.LoadAllColumns
                    ? new string[0]
                    : action.ColumnNames.ToArray();

            // One driver, with its password and column list, is created per action and shared by
            // every file in Dataset mode and by the server path.
            var driver = new DatasetImportDriver(
                cancellationToken: at,
                password: action.Password,
                columnsToLoad: columnsToLoad );

            Func<string, Field[]> importFunc =
                path => driver.LoadDatasetFromFile(path: path, warnOnDiffVersion: false).Fields;

            switch (action.Mode)
            {
                case DatasetImportExportMode.Dataset:
                    {
                        return DoImport(
                            context: context,
                            action: action,
                            fileImporter: CreateFileImporter(importFunc));
                    }

                case DatasetImportExportMode.MorphServer:
                    {
                        // Server mode passes the token and the shared driver to the DoImport
                        // overload that takes a driver instead of a FileImporter.
                        return DoImport(context, action, at, driver, null);
                    }
                default:
                    // Any other mode value goes to Helper.systemfail, and its value is returned.
                    return Helper.systemfail<ActionResult>(
                        "Unexpected import mode: " + action.Mode);
            }
        }

        /// <summary>
        /// Builds the FileProcessed handler. It captures the mode flag, the context and the
        /// caller's warning list, so every file's result updates the same list and counter.
        /// </summary>
        private static EventHandler<FileProcessingResult> 
                    processFileResult(bool isMultipleFilesMode,
                        EvaluationContext context, List<string> warnings)
        {
            return (sender, result) =>
            {
                if(result is FileProcessingResult.Success)
                {
                    var s = ((FileProcessingResult.Success)result);

                    // The counter grows in multi-file mode, or when a single file yields more than
                    // one dataset. For example, a single file that yields 3 datasets in OneFile
                    // mode calls IncrementBy(3), while a single file with one dataset leaves the
                    // counter as it is.
                    if (isMultipleFilesMode ||
                        s.DatasetsImported > 1 
                            // Datasets could be imported for excel files. One file => many datasets.
                        )
                    {
                        // Real number of datasets could be greater than imported files number because of 
                        // "import from excel" mode. 
                        var datasetsCounter = s.DatasetsImported;

                        // Increment global datasets counter.
                        context.OnDatasetsCounterChanged(
                            context.Connection.DatasetsCounter.IncrementBy(datasetsCounter));
                    }

                    // Gather warnings
                    if(s.HasWarnings)
                    {
                        // In multi-file mode each warning is prefixed with its file: warning "x"
                        // from a.csv becomes "File a.csv: x". A single file's warnings are kept as
                        // they are.
                        var warnings1 = isMultipleFilesMode
                            ? from w in s.ImportWarnings
                              select ("File " + s.FileName + ": " + w)
                            : s.ImportWarnings;

                        warnings.AddRange(warnings1);
                    }
                }
                else if(result is FileProcessingResult.Error)
                {
                    // In multi-file mode a new Exception holds only the original message with the
                    // file name in front. In single-file mode the original exception object is
                    // thrown from inside the event handler.
                    var e = (FileProcessingResult.Error)result;

                    // Throw import exception
                    Exception actualException = isMultipleFilesMode
                        ? new Exception("File " + e.FileName + ": " + e.ImportException.Message)
                        : e.ImportException;

                    throw actualException;
                }
                else
                {
                    // Any other result subtype is reported through Helper.systemfail, and its
                    // return value is discarded.
                    Helper.systemfail<Unit>(
                        "Unexpected streamResult object: " + result.GetType().FullName);
                }
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Json;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.Parquet;
using Morph.DataDrivers.Qvd;
using Morph.DataDrivers.Spss;
using Morph.DataDrivers.Text;
using Morph.DataDrivers.Xml;
using Morph.Engine.Sas;
using Morph.FSContracts;
using Morph.FSContracts.RunEnvironments;
using static Morph.FSContracts.Helper;

internal static partial class ImportHelpers
{
    internal static Morph.Engine.Types.ActionResult RunImportAction(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ActionBase action,
        Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter fileImporter)
    {
        // Only actions that carry an input file definition can be imported this way. Any other
        // action is an argument error.
        var actionWithInputFile = action as IActionWithInputFile;
        IActionWithInputFile val;
        InputFileDefinition inputFileDefinition;
        if (actionWithInputFile != null)
        {
            val = actionWithInputFile;
            inputFileDefinition = val.InputFileDefinition;
        }
        else
        {
            throw new ArgumentException(StringLookup.LookupString(-1667721994), StringLookup.LookupString(-1667722238));
        }

        var inputFileDefinition2 = inputFileDefinition;
        var token = context.CancellationToken;
        // Checked before listing files, so a cancelled run does no file-system work.
        token.ThrowIfCancellationRequested();
        var collection = inputFileDefinition2.GetFiles(context.Model.Project, context.Model.Parameters, action.FirstInput);
        // Mode is anything other than the default file mode. In that case an empty file list is an
        // error, and the same flag makes the result handler tick progress for every file, prefix
        // warnings with the file name and wrap errors with the file name.
        var num = default(Morph.CSContracts.InputFileDefinitionMode) != inputFileDefinition2.Mode;
        // In the default mode an empty list is allowed and simply imports nothing from this step.
        if (num && collection.Count == 0)
        {
            throw new Exception(StringLookup.LookupString(-1667722231));
        }

        var filesImporter =
            new Morph.DataDrivers.Common.MultipleFilesImporter.FilesImporter(
                inputFileDefinition2.IncludeFilePaths, false);
        var list = new List<string>();
        // The handler must be attached before RunImport starts, or results for the first files
        // would be missed. It fills `list`, which becomes this action's warnings.
        CommonExtensions.AddToObservable(
            Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers
                .CreateEvent<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult>,
                    Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult>(
                    new FileProcessedSubscriber(filesImporter),
                    new FileProcessedUnsubscriber(filesImporter),
                    FileProcessedHandlerFactory.Instance),
            new FileProcessingResultHandler(context, num, list));
        Morph.FSContracts.Field[] fields;
        // These three formats carry their own column formats, so their fields keep them. Every
        // other format gets fields without format.
        if (action is Morph.CSContracts.Actions.ImportApacheParquetAction ||
            action is Morph.CSContracts.Actions.ImportQlikViewAction ||
            action is Morph.CSContracts.Actions.ImportDatasetAction)
        {
            fields = action.NewFieldsWithFormat(filesImporter.RunImport(collection, fileImporter, context.CancellationToken));
        }
        else
        {
            fields = action.NewFields(filesImporter.RunImport(collection, fileImporter, context.CancellationToken));
        }

        return new Morph.Engine.Types.ActionResult(fields, list.ToArray(),
            Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
    }

    /// <summary>
    /// Both parsers report row progress into importContext, and both start counting from the rows
    /// already imported from earlier files. This keeps the numbering continuous across files.
    /// </summary>
    internal static Task<Morph.DataDrivers.Common.ImportResult> ImportDelimitedTextAsync(Morph.Engine.EvaluationContext context, bool useNewParser,
        DelimitedTextImportDriverOptions options, string filePath, Morph.DataDrivers.Common.ImportContext importContext)
    {
        if (useNewParser)
        {
            var newDelimitedTextFileImportDriver =
                new Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver(filePath, options, context.CancellationToken);
            CommonExtensions.AddToObservable(
                Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers
                    .CreateEvent<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>,
                        Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>(
                        new NewDelimitedRowsSubscriber(newDelimitedTextFileImportDriver),
                        new NewDelimitedRowsUnsubscriber(newDelimitedTextFileImportDriver),
                        RowsHandlerFactory.Instance),
                new ImportContextNotifier(importContext));
            // The cast selects the base-class LoadDataset overload that takes the starting row
            // count.
            return Task.FromResult(((NewDelimitedTextImportDriverBase)newDelimitedTextFileImportDriver).LoadDataset(importContext.RowsAlreadyImported));
        }

        // The legacy driver stands nowhere; the legacy branch reads with the built delimited driver.
        var delimitedTextImportDriver = new Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver(filePath, options, context.CancellationToken);
        CommonExtensions.AddToObservable(
            Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers
                .CreateEvent<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>,
                    Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>(
                    new DelimitedRowsSubscriber(delimitedTextImportDriver),
                    new DelimitedRowsUnsubscriber(delimitedTextImportDriver),
                    DelimitedRowsHandlerFactory.Instance),
            new RowsProcessedNotifier(importContext));
        return Task.FromResult(delimitedTextImportDriver.LoadDataset(importContext.RowsAlreadyImported));
    }

    internal static Morph.Engine.Types.ActionResult ExecuteDelimitedTextImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportDelimitedTextAction action)
    {
        // The new parser is used unless the legacy-parser flag is set. SplitFileFields follows the
        // same flag.
        var num = !Morph.Engine.FeatureFlags.UseLegacyCsvParser;
        var delimitedTextImportDriverOptions =
            new DelimitedTextImportDriverOptions(action, context.Model.Parameters);
        return RunImportAction(context, action,
            new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new DelimitedTextImportState(context, num,
                    delimitedTextImportDriverOptions)
                .iet));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class FileProcessedRelay
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object, FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult
            , Unit>> Callback;

        public FileProcessedRelay(
            FSharpFunc<object,
                FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult, Unit>> callback)
        {
            Callback = callback;
        }

        internal void RaiseFileProcessed(object sender, Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult result)
        {
            FSharpFunc<object, Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult>.InvokeFast(Callback, sender, result);
        }
    }

    /// <summary>
    /// Removes handlers from the RowsProcessed event of the legacy branch's driver (the built
    /// delimited driver, as the legacy driver stands nowhere).
    /// </summary>
    [Serializable]
    internal sealed class DelimitedRowsUnsubscriber : FSharpFunc<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>, Unit>
    {
        public Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver Driver;

        [DebuggerNonUserCode]
        internal DelimitedRowsUnsubscriber(Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver driver)
        {
            Driver = driver;
        }

        public override Unit Invoke(EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs> handler)
        {
            Driver.RowsProcessed -= handler;
            return null;
        }
    }

    /// <summary>
    /// Adds handlers to the new delimited driver's RowsProcessed event.
    /// </summary>
    [Serializable]
    internal sealed class NewDelimitedRowsSubscriber : FSharpFunc<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>, Unit>
    {
        public NewDelimitedTextFileImportDriver Driver;

        [DebuggerNonUserCode]
        internal NewDelimitedRowsSubscriber(NewDelimitedTextFileImportDriver driver)
        {
            Driver = driver;
        }

        public override Unit Invoke(EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs> handler)
        {
            Driver.RowsProcessed += handler;
            return null;
        }
    }

    /// <summary>
    /// Adds handlers to FileProcessed for the event that CreateEvent builds in RunImportAction.
    /// </summary>
    [Serializable]
    internal sealed class FileProcessedSubscriber : FSharpFunc<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult>, Unit>
    {
        public Morph.DataDrivers.Common.MultipleFilesImporter.FilesImporter Importer;

        [DebuggerNonUserCode]
        internal FileProcessedSubscriber(Morph.DataDrivers.Common.MultipleFilesImporter.FilesImporter importer)
        {
            Importer = importer;
        }

        public override Unit Invoke(EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult> handler)
        {
            Importer.FileProcessed += handler;
            return null;
        }
    }

    /// <summary>
    /// Forwards row progress from the new delimited driver to the import context.
    /// </summary>
    [Serializable]
    internal sealed class ImportContextNotifier : FSharpFunc<
        Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>
    {
        public ImportContext Context;

        [DebuggerNonUserCode]
        internal ImportContextNotifier(ImportContext context)
        {
            Context = context;
        }

        public override Unit Invoke(
            Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs args)
        {
            Context.OnRowsProcessed(args);
            return null;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class RowsProcessedForwarder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object,
            FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>> Handler;

        public RowsProcessedForwarder(
            FSharpFunc<object,
                FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>> handler)
        {
            Handler = handler;
        }

        internal void RaiseRowsProcessed(object sender, Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs args)
        {
            FSharpFunc<object, Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>.InvokeFast(Handler, sender, args);
        }
    }

    /// <summary>
    /// Removes what FileProcessedSubscriber added. It must use the same handler instance, or
    /// removal has no effect.
    /// </summary>
    [Serializable]
    internal sealed class FileProcessedUnsubscriber : FSharpFunc<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult>, Unit>
    {
        public Morph.DataDrivers.Common.MultipleFilesImporter.FilesImporter Importer;

        [DebuggerNonUserCode]
        internal FileProcessedUnsubscriber(Morph.DataDrivers.Common.MultipleFilesImporter.FilesImporter importer)
        {
            Importer = importer;
        }

        public override Unit Invoke(EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult> handler)
        {
            Importer.FileProcessed -= handler;
            return null;
        }
    }

    /// <summary>
    /// Forwards row progress from the legacy delimited driver to the import context.
    /// </summary>
    [Serializable]
    internal sealed class RowsProcessedNotifier : FSharpFunc<
        Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>
    {
        public ImportContext Context;

        [DebuggerNonUserCode]
        internal RowsProcessedNotifier(ImportContext context)
        {
            Context = context;
        }

        public override Unit Invoke(
            Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs args)
        {
            Context.OnRowsProcessed(args);
            return null;
        }
    }

    [Serializable]
    internal sealed class FileProcessedHandlerFactory : FSharpFunc<
        FSharpFunc<object, FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult, Unit>>,
        EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult>>
    {
        internal static readonly FileProcessedHandlerFactory Instance = new FileProcessedHandlerFactory();

        [DebuggerNonUserCode]
        internal FileProcessedHandlerFactory()
        {
        }

        /// <summary>
        /// Turns a curried F# handler into a .NET EventHandler so it can be added to and removed
        /// from FileProcessed.
        /// </summary>
        public override EventHandler<
            Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult> Invoke(
            FSharpFunc<object, FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult, Unit>>
                callback)
        {
            return new FileProcessedRelay(callback).RaiseFileProcessed;
        }
    }

    /// <summary>
    /// Adds handlers to the RowsProcessed event of the legacy branch's driver (the built
    /// delimited driver, as the legacy driver stands nowhere).
    /// </summary>
    [Serializable]
    internal sealed class DelimitedRowsSubscriber :
        FSharpFunc<EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>, Unit>
    {
        public Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver Driver;

        [DebuggerNonUserCode]
        internal DelimitedRowsSubscriber(Morph.DataDrivers.Text.NewDelimitedTextFileImportDriver driver)
        {
            Driver = driver;
        }

        public override Unit Invoke(
            EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs> handler)
        {
            Driver.RowsProcessed += handler;
            return null;
        }
    }

    [Serializable]
    internal sealed class FileProcessingResultHandler : FSharpFunc<
        Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult, Unit>
    {
        public Morph.Engine.EvaluationContext Context;

        public bool ThrowOnError;

        public List<string> Warnings;

        [DebuggerNonUserCode]
        internal FileProcessingResultHandler(Morph.Engine.EvaluationContext context, bool throwOnError, List<string> warnings)
        {
            Context = context;
            ThrowOnError = throwOnError;
            Warnings = warnings;
        }

        /// <summary>
        /// Called once per file processed by FilesImporter. Error results throw and stop the whole
        /// import. Success results report progress and collect warnings. Any other result type is
        /// treated as an internal failure.
        /// </summary>
        public override Unit Invoke(
            Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult result)
        {
            if (!(result is Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult.Error))
            {
                if (result is Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult.Success)
                {
                    var success =
                        (Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult.Success)result;
                    // Progress is ticked per dataset. In the default mode it is ticked only when
                    // one file gave more than one dataset, so a single-dataset file does not add a
                    // tick.
                    if (ThrowOnError || success.DatasetsImported > 1)
                    {
                        Context.TickIterations(success.DatasetsImported);
                    }

                    // Nothing more is done when there are no warnings, so the shared list is only
                    // touched when needed.
                    if (!success.HasWarnings)
                    {
                        return null;
                    }

                    var list = Warnings;
                    IEnumerable<string> collection;
                    // With several files, each warning is prefixed with its file name so the user
                    // can tell which file it came from. A single file's warnings are kept as they
                    // are.
                    if (ThrowOnError)
                    {
                        var importWarnings = success.ImportWarnings;
                        collection = SeqModule.Map(new SuccessWarningPrefixer(success), importWarnings);
                    }
                    else
                    {
                        collection = success.ImportWarnings;
                    }

                    list.AddRange(collection);
                    return null;
                }
            }
            else
            {
                var error =
                    (Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult.Error)result;
                // The source exception is kept as the inner exception, and the message gains the
                // file name.
                if (ThrowOnError)
                {
                    var ex = error.ImportException.SourceException;
                    throw new Exception(StringLookup.LookupString(-1667720592) + error.FileName, ex);
                }

                // In the default mode the captured exception is rethrown as it was, without the
                // file name added. The return after it is never reached.
                error.ImportException.Throw();
                return null;
            }

            // Reached only for a result that is neither Error nor Success. The runtime type name
            // goes into the failure text.
            return systemfail<Unit>(StringLookup.LookupString(-1667720318) + ((object)result).GetType().FullName);
        }
    }

    [Serializable]
    internal sealed class DelimitedRowsHandlerFactory : FSharpFunc<FSharpFunc<object,
            FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>>,
        EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>>
    {
        internal static readonly DelimitedRowsHandlerFactory Instance = new DelimitedRowsHandlerFactory();

        [DebuggerNonUserCode]
        internal DelimitedRowsHandlerFactory()
        {
        }

        public override EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs> Invoke(
            FSharpFunc<object,
                    FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>>
                handler)
        {
            return new RowsProcessedEventBridge(handler).RaiseRowsProcessedEvent;
        }
    }

    /// <summary>
    /// Removes handlers from the new delimited driver's RowsProcessed event.
    /// </summary>
    [Serializable]
    internal sealed class NewDelimitedRowsUnsubscriber : FSharpFunc<
        EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>, Unit>
    {
        public NewDelimitedTextFileImportDriver Driver;

        [DebuggerNonUserCode]
        internal NewDelimitedRowsUnsubscriber(NewDelimitedTextFileImportDriver driver)
        {
            Driver = driver;
        }

        public override Unit Invoke(
            EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs> handler)
        {
            Driver.RowsProcessed -= handler;
            return null;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class DelimitedTextImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public bool UseNewParser;

        public DelimitedTextImportDriverOptions Options;

        public DelimitedTextImportState(Morph.Engine.EvaluationContext context, bool useNewParser, DelimitedTextImportDriverOptions options)
        {
            Context = context;
            UseNewParser = useNewParser;
            Options = options;
        }
    }

    [Serializable]
    internal sealed class SuccessWarningPrefixer : FSharpFunc<string, string>
    {
        public Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult.Success Success;

        [DebuggerNonUserCode]
        internal SuccessWarningPrefixer(Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult.Success success)
        {
            Success = success;
        }

        /// <summary>
        /// The result is the first lookup text, then the file name, then the second lookup text,
        /// then the original warning.
        /// </summary>
        public override string Invoke(string warning)
        {
            return StringLookup.LookupString(-1667720276) + ((Morph.DataDrivers.Common.MultipleFilesImporter.FileProcessingResult)Success).FileName +
                StringLookup.LookupString(-1667720193) + warning;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class RowsProcessedEventBridge
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object,
            FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>> Handler;

        public RowsProcessedEventBridge(
            FSharpFunc<object,
                FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>> handler)
        {
            Handler = handler;
        }

        internal void RaiseRowsProcessedEvent(object sender, Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs args)
        {
            FSharpFunc<object, Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>.InvokeFast(Handler, sender, args);
        }
    }

    [Serializable]
    internal sealed class RowsHandlerFactory : FSharpFunc<
        FSharpFunc<object,
            FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>>,
        EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs>>
    {
        internal static readonly RowsHandlerFactory Instance = new RowsHandlerFactory();

        [DebuggerNonUserCode]
        internal RowsHandlerFactory()
        {
        }

        public override EventHandler<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs> Invoke(
            FSharpFunc<object,
                FSharpFunc<Morph.DataDrivers.Common.MultipleFilesImporter.RowsProcessedEventArgs, Unit>> handler)
        {
            return new RowsProcessedForwarder(handler).RaiseRowsProcessed;
        }
    }
}

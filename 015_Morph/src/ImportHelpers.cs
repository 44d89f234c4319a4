/*
 * Turns imported data into Morph fields. Comma-separated lines become typed columns, and dataset
 * files are loaded through a DatasetImportDriver, either from a local path or from a Morph server.
 * Rows of DataValue are written into proto columns, and SAS column metadata is picked by name.
 * ExecuteDatasetImport chooses the route from the action's mode and, for server imports, from the
 * engine client tag. It then reaches the driver through a connection or through a server file
 * resolved to a local path. Async calls are blocked on with FSharpAsync.RunSynchronously, so these
 * methods finish on the caller's thread, and the sealed classes carry captured state into F#
 * callbacks.
 */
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
using Morph.DataDrivers.FileSplitter;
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
    internal static FSharpList<string> TrueTokens => ConstantLists.FirstList;

    internal static FSharpList<string> FalseTokens => ConstantLists.SecondList;

    /// <summary>
    /// Builds one column from position columnIndex of every row. Each raw string becomes a Cell by
    /// exact comparison against lookup strings.
    /// </summary>
    internal static Morph.FSContracts.ColumnBase BuildColumnFromRows(FSharpList<string[]> rows, int columnIndex)
    {
        string text;
        // The builder is sized from the row count, since exactly one cell is added per row.
        var columnBuilder = new Morph.FSContracts.ColumnBuilder(rows.Length);
        var fSharpList = rows;
        var fSharpList2 = fSharpList.TailOrNull;
        // An F# list ends in an empty node whose TailOrNull is null, so the loop visits every real
        // row and stops at that terminator. An empty list yields an empty column.
        while (fSharpList2 != null)
        {
            var array = fSharpList.HeadOrDefault;
            var columnBuilder2 = columnBuilder;
            // Every row needs at least columnIndex + 1 entries, or this indexing throws.
            text = array[columnIndex];
            Morph.FSContracts.Cell cell;
            // The matches are ordinal and case-sensitive and are tried in order. The first string
            // gives an empty cell, the next two give true and false, and the fourth gives an error
            // cell. Any other text goes to Cell.New.
            if (string.Equals(text, StringLookup.LookupString(-1667720220)))
            {
                cell = Morph.FSContracts.Cell.Nothing;
            }
            else if (string.Equals(text, StringLookup.LookupString(-1667720426)))
            {
                cell = Morph.FSContracts.Cell.NewBoolean(true);
            }
            else if (string.Equals(text, StringLookup.LookupString(-1667720419)))
            {
                cell = Morph.FSContracts.Cell.NewBoolean(false);
            }
            else if (!string.Equals(text, StringLookup.LookupString(-1667720439)))
            {
                cell = Morph.FSContracts.Cell.New(text);
            }
            else
            {
                // The error text comes from a printf format that takes an int, filled with the
                // zero-based column index.
                cell = Morph.FSContracts.Cell.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(
                        new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>(
                            StringLookup.LookupString(-1667720395)))
                    .Invoke(columnIndex));
            }

            columnBuilder2.Add(cell);
            // Moves to the next node. The tail check above ends the loop once the terminator is
            // reached.
            fSharpList = fSharpList2;
            fSharpList2 = fSharpList.TailOrNull;
        }

        return columnBuilder.ToColumn();
    }

    /// <summary>
    /// Treats the first line as a header and the rest as data, both split on plain commas. One
    /// field is built per header name.
    /// </summary>
    internal static Morph.FSContracts.Field[] ParseFields(FSharpList<string> lines)
    {
        // An empty list throws here. The header is split with no quote handling, so each
        // comma-separated part becomes a field name in order.
        var header = ListModule.OfArray(lines[0].Split(','));
        // Every data row is split the same way. A row with fewer parts than the header makes
        // BuildColumnFromRows throw for the later columns.
        var rows = ListModule.Map(CommaSplitFunc.Instance,
            SeqModule.ToList(
                SeqModule.Skip(1, lines)));
        // For example, lines "a,b", "1,2" and "3,4" give field a built from "1","3" and field b
        // from "2","4". Each field rescans all rows, so the cost is columns times rows.
        return SeqModule.ToArray(SeqModule.MapIndexed(new FieldFactory(rows), header));
    }

    /// <summary>
    /// Adapts a synchronous path-to-(fields, warnings) function into the FileImporter delegate
    /// expected by the multiple-files importer.
    /// </summary>
    internal static Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter CreateFileImporter(
        FSharpFunc<string, Tuple<Morph.FSContracts.Field[], string[]>> reader)
    {
        return new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new ImportResultAdapter(reader).LoadWithWarningsAsync);
    }

    /// <summary>
    /// Loads a dataset over an existing server connection and blocks until the task completes.
    /// </summary>
    internal static DatasetImportResult LoadDatasetFromServer(Morph.DataDrivers.Hibc.DatasetImportDriver driver,
        Morph.DataDrivers.MorphServer.IServerConnection connection, string filePath)
    {
        var computation = FSharpAsync.AwaitTask(driver.LoadDatasetFromServerAsync(connection, filePath, false));
        // Passing null for timeout and token uses RunSynchronously defaults, so any fault in the
        // task is raised here as an exception.
        return FSharpAsync.RunSynchronously(computation, null, null);
    }

    /// <summary>
    /// Gets a cached connection, or opens one, from the context's connection pool. The spec is
    /// derived from the connector, and the call blocks until the connection is ready.
    /// </summary>
    internal static Morph.DataDrivers.MorphServer.IServerConnection GetServerConnection(Morph.Engine.EvaluationContext context,
        CancellationToken token, Morph.CSContracts.DataConnectors.MorphServerDataConnector connector)
    {
        var computation =
            FSharpAsync.AwaitTask(context.ServerConnections.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), token));
        return FSharpAsync.RunSynchronously(computation, null, null);
    }

    /// <summary>
    /// Used when the engine itself runs on a server. It prefers reading the file straight from disk
    /// and falls back to loading over a connection.
    /// </summary>
    internal static DatasetImportResult ImportDatasetFromServer(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportDatasetAction action, CancellationToken token,
        Morph.DataDrivers.Hibc.DatasetImportDriver driver, Morph.Engine.ServerRunEnv runEnv, string filePath,
        ServerSpaceFileAccessMode accessMode)
    {
        // The run environment's initiator, space, resolver and run id form the context that
        // MorphServerHelper uses to map space paths to files.
        var serverFileAccessContext = new ServerExecutionContext(runEnv.InvocatorDetails.InitiatorContextDescriptor,
            runEnv.SpaceName, runEnv.SpaceFileResolver, runEnv.InstanceRunId);
        var morphServerHelper = new MorphServerHelper(FSharpOption<ServerExecutionContext>.Some(serverFileAccessContext));
        DatasetImportResult result;
        // With a server link, the file is always resolved in the run environment's own space
        // rather than the connector's.
        if (action.UseServerLink)
        {
            var computation =
                FSharpAsync.AwaitTask(morphServerHelper.ResolveServerFileAsLocalFile(runEnv.SpaceName, filePath, accessMode));
            var serverFileResolveResult = FSharpAsync.RunSynchronously(computation, null, null);
            // Any result other than Ok aborts here, since this branch has no HTTP fallback.
            if (!(serverFileResolveResult is ServerFileResolveResult.Ok))
            {
                throw new Exception(StringLookup.LookupString(-1667701461));
            }

            result = driver.LoadDatasetFromFile(
                ((ServerFileResolveResult.Ok)serverFileResolveResult).fullFilePath, true);
        }
        else
        {
            var connector = context.GetConnector<MorphServerDataConnector>(action);
            // The connection is opened before the check because the check needs it. It also serves
            // as the fallback in both branches below.
            var iServerConnection = GetServerConnection(context, token, connector);
            var computation2 =
                FSharpAsync.AwaitTask(
                    morphServerHelper.CanOptimizeAndUseLocalFileAccessInsteadOfHttp(connector.Space,
                        iServerConnection, token));
            var fromResult = FSharpAsync.RunSynchronously(computation2, null, null);
            // Only when the helper reports that local file access can replace HTTP for the
            // connector's space is resolution tried.
            if (fromResult)
            {
                var computation3 =
                    FSharpAsync.AwaitTask(
                        morphServerHelper.ResolveServerFileAsLocalFile(connector.Space, filePath, accessMode));
                var serverFileResolveResult2 = FSharpAsync.RunSynchronously(computation3, null, null);
                // A failed resolution silently falls back to loading over the connection instead
                // of throwing.
                if (serverFileResolveResult2 is ServerFileResolveResult.Ok)
                {
                    result = driver.LoadDatasetFromFile(
                        ((ServerFileResolveResult.Ok)serverFileResolveResult2).fullFilePath,
                        true);
                }
                else
                {
                    result = LoadDatasetFromServer(driver, iServerConnection, filePath);
                }
            }
            else
            {
                result = LoadDatasetFromServer(driver, iServerConnection, filePath);
            }
        }

        return result;
    }

    /// <summary>
    /// Runs an import dataset action and dispatches on the action mode. Local mode goes through the
    /// file importer, while server mode loads a single file and wraps its fields and warnings.
    /// </summary>
    internal static Morph.Engine.Types.ActionResult ExecuteDatasetImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportDatasetAction action)
    {
        var mdp = context.CancellationToken;
        // When LoadAllColumns is set, an empty name array is passed to the driver in place of
        // action.ColumnNames.
        var array = action.LoadAllColumns
            ? Array.Empty<string>()
            : SeqModule.ToArray(action.ColumnNames);
        var datasetImportDriver = new Morph.DataDrivers.Hibc.DatasetImportDriver(mdp,
            action.Password, array,
            new Morph.DataDrivers.Hibc.ImportModeSettings(action.ImportMode,
                action.ImportFileMetadata, action.ImportCustomProperties));
        // The same driver backs both routes. Here it is wrapped as a function from path to fields
        // and warnings.
        FSharpFunc<string, Tuple<Morph.FSContracts.Field[], string[]>> loadDataset = new DatasetFileLoader(datasetImportDriver);
        switch (action.Mode)
        {
            case DatasetImportExportMode.Local:
                return RunImportAction(context, action, CreateFileImporter(loadDataset));
            case DatasetImportExportMode.Server:
            {
                // The server path is text evaluated against the model parameters and the action's
                // first input.
                var filePath = action.ServerFilePath.GetTextValue(context.Model.Parameters, action.FirstInput, false);
                Morph.Engine.EngineClient engineClient = context.RunSessionConfig.Client;
                DatasetImportResult result2;
                // Tags 0, 1 and 3 load over a connection. Any other tag is cast to
                // EngineClient.Server, and that route can read server files locally.
                switch (engineClient.Tag)
                {
                    case 0:
                    case 1:
                    case 3:
                    {
                        if (action.UseServerLink)
                        {
                            var serverLinkType = context.RunSessionConfig.LinkType;
                            // A server link needs a configured link type; without one the import
                            // throws.
                            if (serverLinkType.IsNone)
                            {
                                throw new Exception(StringLookup.LookupString(-1667701103));
                            }

                            // The link type is cast to ConnectionFactory, and the factory is
                            // invoked with the action's cancellation token to get a connection.
                            var connectionFactory = ((Morph.Engine.ServerLinkType.ConnectionFactory)serverLinkType).Item;
                            var computation = FSharpAsync.AwaitTask(connectionFactory.Invoke(mdp));
                            result2 = LoadDatasetFromServer(datasetImportDriver,
                                FSharpAsync.RunSynchronously(computation, null, null), filePath);
                        }
                        else
                        {
                            var connector =
                                context.GetDataConnector<MorphServerDataConnector>(action);
                            result2 = LoadDatasetFromServer(datasetImportDriver, GetServerConnection(context, mdp, connector),
                                filePath);
                        }

                        break;
                    }

                    default:
                    {
                        var server = (Morph.Engine.EngineClient.Server)engineClient;
                        result2 = ImportDatasetFromServer(context, action, mdp, datasetImportDriver, server.Item, filePath,
                            ServerSpaceFileAccessMode.Read);
                        break;
                    }
                }

                var result3 = result2;
                var warnings = result3.Warnings;
                // Loaded fields pass through action.NewFields. The driver's warnings are returned
                // with an empty second warning array.
                var fields = action.NewFields(result3.Fields);
                return new Morph.Engine.Types.ActionResult(fields, warnings, Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
            }
            default:
            {
                // An unhandled mode ends in systemfail, whose message is a lookup string followed
                // by the mode value.
                var map = StringLookup.LookupString(-1667701069);
                var importMode = action.Mode;
                return systemfail<Morph.Engine.Types.ActionResult>(map + importMode);
            }
        }
    }

    /// <summary>
    /// Closure for MapIndexed in ParseFields. It keeps the split data rows so that each (index,
    /// header name) pair becomes a field over that column.
    /// </summary>
    [Serializable]
    internal sealed class FieldFactory : OptimizedClosures.FSharpFunc<int, string, Morph.FSContracts.Field>
    {
        public FSharpList<string[]> Rows;

        [DebuggerNonUserCode]
        internal FieldFactory(FSharpList<string[]> rows)
        {
            Rows = rows;
        }

        public override Morph.FSContracts.Field Invoke(int index, string name)
        {
            return new Morph.FSContracts.Field(name, BuildColumnFromRows(Rows, index));
        }
    }

    /// <summary>
    /// Writes one row of values into the proto columns and pads any columns that the row did not
    /// reach with empty cells.
    /// </summary>
    [Serializable]
    internal sealed class ProtoColumnFiller : FSharpFunc<IEnumerable<ComparisonHelpers.DataValue>, Unit>
    {
        public CancellationToken Token;
        public Morph.FSContracts.IProtoColumn[] Columns;

        public int ColumnCount;

        /// <summary>
        /// The counter is shared with ProtoColumnValueWriter, which increments it once per value
        /// written.
        /// </summary>
        public FSharpRef<int> Index;

        [DebuggerNonUserCode]
        internal ProtoColumnFiller(CancellationToken token, Morph.FSContracts.IProtoColumn[] columns, int columnCount, FSharpRef<int> index)
        {
            Token = token;
            Columns = columns;
            ColumnCount = columnCount;
            Index = index;
        }

        public override Unit Invoke(IEnumerable<ComparisonHelpers.DataValue> values)
        {
            // The counter is reset per row, because the same ref is reused across rows.
            Index.contents = 0;
            // Seq.iter2 stops at the shorter of values and Columns. After it returns, Index holds
            // how many leading columns received a value.
            SeqModule.Iterate2(new ProtoColumnValueWriter(Token, Index), values, Columns);
            if (Index.contents >= ColumnCount)
            {
                return null;
            }

            // For example, with ColumnCount 5 and 3 values written, num2 is 2. Columns[3] and
            // Columns[4] then get AddNothing. ColumnCount must not exceed Columns.Length.
            var num = 1;
            var num2 = ColumnCount - Index.contents;
            if (num2 >= num)
            {
                do
                {
                    Columns[Index.contents + num - 1].AddNothing();
                    num++;
                } while (num != num2 + 1);
            }

            return null;
        }
    }

    /// <summary>
    /// Closure over a SAS file and a name set. It keeps only the column names in the set and pairs
    /// each kept name with its metadata entry.
    /// </summary>
    [Serializable]
    internal sealed class SasColumnFilter : OptimizedClosures.FSharpFunc<int, string,
        FSharpOption<Tuple<string, ComparisonHelpers.Index>>>
    {
        public SasFile SasFile;

        public HashSet<string> Names;

        [DebuggerNonUserCode]
        internal SasColumnFilter(SasFile sasFile, HashSet<string> names)
        {
            SasFile = sasFile;
            Names = names;
        }

        /// <summary>
        /// Returns Some(name, SasFile.Metadata.kzq[index]) when Names contains the name under the
        /// set's comparer, and otherwise null, which is F# None.
        /// </summary>
        public override FSharpOption<Tuple<string, ComparisonHelpers.Index>> Invoke(int index, string name)
        {
            if (Names.Contains(name))
            {
                return FSharpOption<Tuple<string, ComparisonHelpers.Index>>.Some(new Tuple<string, ComparisonHelpers.Index>(name, SasFile.Metadata.kzq[index]));
            }

            return null;
        }
    }

    /// <summary>
    /// Appends a single DataValue to a proto column according to its tag and counts the write.
    /// </summary>
    [Serializable]
    internal sealed class ProtoColumnValueWriter : OptimizedClosures.FSharpFunc<ComparisonHelpers.DataValue, Morph.FSContracts.IProtoColumn, Unit>
    {
        public CancellationToken Token;

        public FSharpRef<int> Counter;

        [DebuggerNonUserCode]
        internal ProtoColumnValueWriter(CancellationToken token, FSharpRef<int> counter)
        {
            Token = token;
            Counter = counter;
        }

        public override Unit Invoke(ComparisonHelpers.DataValue value, Morph.FSContracts.IProtoColumn column)
        {
            // Cancellation is checked before every cell. A cancelled token throws before the
            // counter moves.
            Token.ThrowIfCancellationRequested();
            // Tags 1 to 3 are date-like and added with AddDateTime, 4 is text, and 5 is an empty
            // cell.
            switch (value.Tag)
            {
                case 1:
                {
                    var dateCase = (ComparisonHelpers.DataValue.DateCase)value;
                    Morph.DataDrivers.Common.ProtoDataset.ProtoColumnExtensions.AddDateTime(column, dateCase.kso);
                    break;
                }
                case 2:
                {
                    var dateSpan = (ComparisonHelpers.DataValue.DateSpanValue)value;
                    Morph.DataDrivers.Common.ProtoDataset.ProtoColumnExtensions.AddDateTime(column, dateSpan.ksw);
                    break;
                }
                case 3:
                {
                    var dateStamp = (ComparisonHelpers.DataValue.DateStampValue)value;
                    Morph.DataDrivers.Common.ProtoDataset.ProtoColumnExtensions.AddDateTime(column, dateStamp.ksy);
                    break;
                }
                case 4:
                {
                    var text = (ComparisonHelpers.DataValue.TextCase)value;
                    column.Add(text.kss);
                    break;
                }
                case 5:
                    column.AddNothing();
                    break;
                // Every other tag is cast to DoubleDatum and added with AddDouble with the flag
                // set to false.
                default:
                {
                    var number = (ComparisonHelpers.DataValue.DoubleDatum)value;
                    Morph.DataDrivers.Common.ProtoDataset.ProtoColumnExtensions.AddDouble(column, number.ktg, false);
                    break;
                }
            }

            // This count is what ProtoColumnFiller compares with ColumnCount to decide how many
            // columns to pad.
            Counter.contents++;
            return null;
        }
    }

    /// <summary>
    /// Returns its argument unchanged. The shared Instance avoids allocating a new closure each
    /// time.
    /// </summary>
    [Serializable]
    internal sealed class IdentityFunc : FSharpFunc<FSharpOption<Tuple<string, ComparisonHelpers.Index>>,
        FSharpOption<Tuple<string, ComparisonHelpers.Index>>>
    {
        internal static readonly IdentityFunc Instance = new IdentityFunc();

        [DebuggerNonUserCode]
        internal IdentityFunc()
        {
        }

        public override FSharpOption<Tuple<string, ComparisonHelpers.Index>> Invoke(FSharpOption<Tuple<string, ComparisonHelpers.Index>> value)
        {
            return value;
        }
    }

    /// <summary>
    /// Wraps the dataset driver as a function from file path to fields and warnings, which is the
    /// shape CreateFileImporter accepts.
    /// </summary>
    [Serializable]
    internal sealed class DatasetFileLoader : FSharpFunc<string, Tuple<Morph.FSContracts.Field[], string[]>>
    {
        public Morph.DataDrivers.Hibc.DatasetImportDriver Driver;

        [DebuggerNonUserCode]
        internal DatasetFileLoader(Morph.DataDrivers.Hibc.DatasetImportDriver driver)
        {
            Driver = driver;
        }

        /// <summary>
        /// Loads the local file with the flag set to true and repackages fields and warnings as a
        /// tuple in that order.
        /// </summary>
        public override Tuple<Morph.FSContracts.Field[], string[]> Invoke(string filePath)
        {
            var datasetImportResult = Driver.LoadDatasetFromFile(filePath, true);
            return new Tuple<Morph.FSContracts.Field[], string[]>(datasetImportResult.Fields,
                datasetImportResult.Warnings);
        }
    }

    /// <summary>
    /// Shared function object that splits a line on every comma with no quote handling, used to
    /// split the data rows in ParseFields.
    /// </summary>
    [Serializable]
    internal sealed class CommaSplitFunc : FSharpFunc<string, string[]>
    {
        internal static readonly CommaSplitFunc Instance = new CommaSplitFunc();

        [DebuggerNonUserCode]
        internal CommaSplitFunc()
        {
        }

        public override string[] Invoke(string line)
        {
            return line.Split(',');
        }
    }

    /// <summary>
    /// Holds the reader so that its LoadWithWarningsAsync method can be bound as the FileImporter
    /// delegate.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ImportResultAdapter
    {
        public FSharpFunc<string, Tuple<Morph.FSContracts.Field[], string[]>> Reader;

        public ImportResultAdapter(FSharpFunc<string, Tuple<Morph.FSContracts.Field[], string[]>> reader)
        {
            Reader = reader;
        }

        /// <summary>
        /// The import context is not used. The reader runs synchronously on the calling thread, and
        /// its result is returned as an already completed task.
        /// </summary>
        internal Task<Morph.DataDrivers.Common.ImportResult> LoadWithWarningsAsync(string filePath,
            Morph.DataDrivers.Common.ImportContext importContext)
        {
            // Because this method is not async, an exception from the reader is thrown directly to
            // the caller rather than stored in a faulted task.
            var tuple = Reader.Invoke(filePath);
            var item = tuple.Item2;
            var item2 = tuple.Item1;
            return Task.FromResult(
                new Morph.DataDrivers.Common.ImportResult(item2,
                    item));
        }
    }

}

// The dataset export runner, moved out of ExportActions.cs (out: the usings of namespaces that stand nowhere); the
// enum cases and run environment members it names read as the built ones.
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.FSContracts.RunEnvironments;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using File = System.IO.File;

internal static partial class ExportActions
{
    /// <summary>
    /// Writes the dataset to a local path. Append mode ignores ServerFileExistsOption entirely, and
    /// only the append branch returns driver output; every other path returns an empty array.
    /// </summary>
    internal static string[] ExportDatasetToFile(ExportDatasetAction v, CancellationToken ad, DatasetExportDriver @as, string by)
    {
        if (v.ExportMode == DatasetExportMode.AppendOrCreate)
            return @as.AppendToFile(by, v.AppendMode, ad);
        switch (v.ServerFileExistsOption)
        {
            case FileExistsOption.HaltProjectExecution:
                @as.ExportToFile(by, FileExistsOptionWithRename.HaltProjectExecution, ad);
                break;
            // UseExisting keeps an existing file untouched and writes nothing; the export only
            // happens when no file is at the path yet.
            case FileExistsOption.DoNothing:
                if (!File.Exists(by))
                    @as.ExportToFile(by, FileExistsOptionWithRename.Overwrite, ad);
                break;
            case FileExistsOption.Overwrite:
                @as.ExportToFile(by, FileExistsOptionWithRename.Overwrite, ad);
                break;
            // Any other option value fails the action through the F# formatted failure, so the
            // return below is never reached in that case.
            default:
                PrintfModule.PrintFormatToStringThenFail<FSharpFunc<FileExistsOption, Unit>, Unit>(new PrintfFormat<FSharpFunc<FileExistsOption, Unit>, Unit, string, Unit, FileExistsOption>( "Invalid serverFileExistsOption: %A")).Invoke(v.ServerFileExistsOption);
                break;
        }
        return new string[0];
    }

    /// <summary>
    /// Blocks on the async server calls. Append returns whatever the driver reports, while a full
    /// export returns an empty array.
    /// </summary>
    internal static string[] ExportDatasetToServer(ExportDatasetAction v, CancellationToken ad, DatasetExportDriver @as, IServerConnection by, string cm, string @do)
    {
        if (v.ExportMode == DatasetExportMode.AppendOrCreate)
        {
            FSharpAsync<string[]> fSharpAsync = FSharpAsync.AwaitTask<string[]>(@as.AppendOnServerAsync(by, cm, @do, v.AppendMode, ad));
            return FSharpAsync.RunSynchronously<string[]>(fSharpAsync,  null,  null);
        }
        FSharpAsync<Unit> fSharpAsync1 = FSharpAsync.AwaitTask(@as.ExportToServerAsync(by, @do, v.ServerFileExistsOption, ad));
        FSharpAsync.RunSynchronously<Unit>(fSharpAsync1,  null,  null);
        return new string[0];
    }

    internal static IServerConnection ResolveServerConnection(EvaluationContext v, CancellationToken ad, MorphServerDataConnector @as)
    {
        FSharpAsync<IServerConnection> fSharpAsync = FSharpAsync.AwaitTask<IServerConnection>(v.ServerConnections.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(@as), ad));
        return FSharpAsync.RunSynchronously<IServerConnection>(fSharpAsync,  null,  null);
    }

    /// <summary>
    /// Server-run path. With UseServerLink the file must resolve to a local path or the action
    /// throws; without it, a local-file resolve is tried only when the helper reports local access
    /// is possible, and any failure there silently falls back to the HTTP export.
    /// </summary>
    internal static string[] ExportDatasetViaServerEnv(EvaluationContext v, ExportDatasetAction ad, CancellationToken @as, DatasetExportDriver by, ServerRunEnv cm, string @do, ServerSpaceFileAccessMode em)
    {
        ServerExecutionContext context = new ServerExecutionContext(cm.InvocatorDetails.InitiatorContextDescriptor, cm.SpaceName, cm.SpaceFileResolver, cm.InstanceRunId);
        MorphServerHelper morphServerHelper = new MorphServerHelper(FSharpOption<ServerExecutionContext>.Some(context));

        if (ad.UseServerLink)
        {
            FSharpAsync<ServerFileResolveResult> fSharpAsync2 = FSharpAsync.AwaitTask<ServerFileResolveResult>(morphServerHelper.ResolveServerFileAsLocalFile(cm.SpaceName, @do, em));
            ServerFileResolveResult serverFileResolveResult2 = FSharpAsync.RunSynchronously<ServerFileResolveResult>(fSharpAsync2,  null,  null);
            // A failed resolve is fatal here, unlike the connector branch below, because there is
            // no server connection to fall back to.
            if (!(serverFileResolveResult2 is ServerFileResolveResult.Ok))
            {
                throw new Exception("Export Transformation: ResolveServerFileAsLocalFile failed.");
            }
            ServerFileResolveResult.Ok ok2 = (ServerFileResolveResult.Ok)serverFileResolveResult2;
            return ExportDatasetToFile(ad, @as, by, ok2.fullFilePath);
        }

        MorphServerDataConnector connector = v.GetConnector<MorphServerDataConnector>(ad);
        IServerConnection serverConnection = ResolveServerConnection(v, @as, connector);
        FSharpAsync<bool> fSharpAsync = FSharpAsync.AwaitTask<bool>(morphServerHelper.CanOptimizeAndUseLocalFileAccessInsteadOfHttp(connector.Space, serverConnection, @as));
        // Local file access is an optimisation only; when it is not available the export goes over
        // the server connection instead.
        if (!FSharpAsync.RunSynchronously<bool>(fSharpAsync,  null,  null))
        {
            return ExportDatasetToServer(ad, @as, by, serverConnection, connector.Space, @do);
        }
        
        FSharpAsync<ServerFileResolveResult> fSharpAsync1 = FSharpAsync.AwaitTask<ServerFileResolveResult>(morphServerHelper.ResolveServerFileAsLocalFile(connector.Space, @do, em));
        ServerFileResolveResult serverFileResolveResult = FSharpAsync.RunSynchronously<ServerFileResolveResult>(fSharpAsync1,  null,  null);
        // A failed resolve is not an error here: the connector already has an open connection, so
        // the export falls back to the server API.
        if (!(serverFileResolveResult is ServerFileResolveResult.Ok))
        {
            return ExportDatasetToServer(ad, @as, by, serverConnection, connector.Space, @do);
        }
        ServerFileResolveResult.Ok ok = (ServerFileResolveResult.Ok)serverFileResolveResult;
        return ExportDatasetToFile(ad, @as, by, ok.fullFilePath);
    }

    /// <summary>
    /// Exports to the tool's own dataset format. Encryption, run metadata and custom properties are
    /// fixed on the driver before the destination is chosen, so the flat file and server branches
    /// write the same content.
    /// </summary>
    internal static ActionResult ExportDataset(EvaluationContext v, ExportDatasetAction ad)
    {
        Tuple<Dataset, Field[], int> properties = ad.Properties;
        Field[] item = properties.Item2;
        Dataset item2 = properties.Item1;
        Project projectInfo = v.Model.Project;
        AnalysisView analysisView = ad.Table.AnalysisView;
        CancellationToken cancellationToken = v.CancellationToken;
        // Encryption is off unless EncryptColumns is set; EncryptAllColumns then overrides the
        // named column list.
        DatasetEncryptionSetting encryptionSettings = ad.EncryptColumns ? (ad.EncryptAllColumns ? new DatasetEncryptionSetting(ad.Password) : new DatasetEncryptionSetting(ad.EncryptedColumnNames,  ad.Password)) : DatasetEncryptionSetting.Disabled;

        string text;
        var tmp = v.RunSessionConfig.Client;
        // The run environment label recorded in the file metadata comes from the union case tag;
        // unknown tags are labelled "DFS" like tag 2.
        switch (tmp.Tag)
        {
            case 0:
                text = "Local PC";
                break;
            case 1:
                text = "Moprh Server";
                break;
            case 2:
                text = "DFS";
                break;
            case 3:
                text = "Local Server";
                break;
            default:
                text = "DFS";
                break;
        }
        string runEnvName = text;
        // The encrypted column count matches the setting above: all columns gives the dataset
        // width, e.g. 12 for a 12-column table, otherwise the number of named columns, and 0 when
        // encryption is off.
        var runtimeColumnEncryptedCount = ad.EncryptColumns ? (ad.EncryptAllColumns ? item2.Width : ad.EncryptedColumnNames.Count) : 0;
        // A missing analysis view counts as unfiltered.
        var isFilteredRuntime = analysisView != null ? !analysisView.IsEmpty : false;

        var fileMetadata = DatasetFileMetadata.CreateFromRuntime(
            runtimeName: runEnvName,
            proj: v.Model.Project,
            runSessionId: v.ContextName,
            rowCnt: item2.Length,
            colCnt: item2.Width,
            encryptedColCnt: runtimeColumnEncryptedCount,
            hasAnalysisView: isFilteredRuntime);

        // Null or empty custom properties yield an empty array, so SetCustomProperties is only
        // called when there is at least one entry.
        var customProperties =
            ad.CustomProperties == null || ad.CustomProperties.Count == 0 ? Array.Empty<MetaKeyValuePair>() : ArrayModule.OfSeq<MetaKeyValuePair>(SeqModule.Map<NameTextPair, MetaKeyValuePair>(new NameTextPairMapper(v, ad, item2), ad.CustomProperties));

        var datasetDriver = new DatasetExportDriver(item2, analysisView, encryptionSettings, fileMetadata);
        if(customProperties.Length > 0)
            datasetDriver.SetCustomProperties(customProperties);

        Field[] item3 = item;
        string[] array;
        switch (ad.Mode)
        {
            case DatasetImportExportMode.Local:
                {
                    string path = AppendExtensionIfMissing(ad.FileName.GetTypifiedPathValue(projectInfo,  ad.Module.Parameters, true, ad.FirstInput), ".sh");

                    // In FlatFile mode the action's FileExistsOption is passed straight to the
                    // driver, unlike the server-run path, which maps ServerFileExistsOption.
                    if (ad.ExportMode == DatasetExportMode.AppendOrCreate)
                        array = datasetDriver.AppendToFile(path, ad.AppendMode, cancellationToken);
                    else
                    {
                        datasetDriver.ExportToFile(path, ad.FileExistsOption, cancellationToken);
                        array = new string[0];
                    }
                    break;
                }
            case DatasetImportExportMode.Server:
                {
                    string path2 = ad.ServerFilePath.GetTextValue(v.Model.Parameters, ad.FirstInput, false);
                    EngineClient engineClient = v.RunSessionConfig.Client;
                    // On a server run environment the file is written through the admin drive
                    // space, whatever the ServerLink setting.
                    if (engineClient is EngineClient.Server)
                    {
                        array = ExportDatasetViaServerEnv(v, ad, cancellationToken, datasetDriver, ((EngineClient.Server)engineClient).Item, path2, ServerSpaceFileAccessMode.Write);
                        break;
                    }
                    // Outside a server run, ServerLink needs a connection-factory link; a dfs link
                    // means a local environment and is rejected.
                    if (ad.UseServerLink)
                    {
                        ServerLinkType serverLinkType = v.RunSessionConfig.LinkType;
                        if (serverLinkType.IsNone)
                            throw new Exception("Server Transformation called with local run environment! Use proper ServerLink");

                        ServerLinkType.ConnectionFactory connectionFactory = (ServerLinkType.ConnectionFactory)serverLinkType;
                        ServerSpaceConnectionFactory f = connectionFactory.Item;
                        FSharpAsync<IServerConnection> fSharpAsync = FSharpAsync.AwaitTask<IServerConnection>(f.Invoke(cancellationToken));
                        IServerConnection serverConnection2 = FSharpAsync.RunSynchronously<IServerConnection>(fSharpAsync,  null,  null);
                        array = ExportDatasetToServer(ad, cancellationToken, datasetDriver, serverConnection2, serverConnection2.SpaceName, path2);
                        break;
                    }
                    // Without ServerLink the connection comes from the action's server data
                    // connector and its configured space.
                    MorphServerDataConnector connector = v.GetConnector<MorphServerDataConnector>(ad);
                    array = ExportDatasetToServer(ad, cancellationToken, datasetDriver, ResolveServerConnection(v, cancellationToken, connector), connector.Space, path2);
                    break;
                }
            default:
                array = Helper.systemfail<string[]>("Export Transformation: Unknown export mode " + ad.Mode.ToString());
                break;
        }

        return new ActionResult(item3, array, new Warning[0], null);
    }

    internal sealed class NameTextPairMapper : FSharpFunc<NameTextPair, MetaKeyValuePair>
    {
        public EvaluationContext Context;
        public ExportDatasetAction Action;

        public Dataset Dataset;

        [DebuggerNonUserCode]
        internal NameTextPairMapper(EvaluationContext v, ExportDatasetAction ad, Dataset @as)
        {
            Context = v;
            Action = ad;
            Dataset = @as;
        }

        /// <summary>
        /// First-value texts (a column's first value) take the field's column format when the field is found; any other text
        /// type, or a field that is missing, gets FormatNone.
        /// </summary>
        public override MetaKeyValuePair Invoke(NameTextPair v)
        {
            Cell textValueAsCell = v.Text.GetValueAsCell(Context.Model.Parameters, Action.FirstInput, false);
            FSharpOption<Field> field = v.Text.Type == TypifiedTextType.FirstValue ? Dataset.FindField(v.Text.Value) : null;
            var fieldFormat = field != null ? field.Value.MetaColumn.Format : ColumnFormat.NoFormat;
            return new MetaKeyValuePair(v.Name, textValueAsCell, fieldFormat);
        }
    }
}

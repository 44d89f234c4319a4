/*
 * Runs file, folder, task and connector commands against one server space that is reached through
 * a shared data connector. Each command method resolves its text parameters from the command's
 * module parameters and first input, gets a connection for this connector's spec from the injected
 * provider, and calls the API client with that connection's session and space name. Listing
 * methods fill one column builder or proto column per output column, one row per server item, and
 * turn them into dataset fields. Downloads and uploads first ask the helper whether the space can
 * be reached as local files, and stream over the API otherwise. Running a task can poll the
 * computation every TaskPoolingInterval until its result is read and acknowledged.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer.Requests;
using Morph.DataDrivers.RepositoryProviders;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.DataServices;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using MorphServerTaskParameterCollection = Morph.CSContracts.Commands.MorphServerTaskParameterCollection;
using NixBasedPathUtil = Morph.CSContracts.Util.NixBasedPathUtil;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>
    /// Driver for MorphServerCommand actions.
    /// </summary>
    public class MorphServerCommandDriver
    {
        /// <summary>
        /// Connector whose spec every command turns into a ConnectorConnectionSpec to get its
        /// connection; it is assigned only after the constructor has checked that its server
        /// address can be computed.
        /// </summary>
        private MorphServerDataConnector connector;
        /// <summary>
        /// Source of the IServerConnection that every command uses. The constructor does not check
        /// it for null, so a null provider fails only at the first command.
        /// </summary>
        private readonly IServerConnectionProvider serverConnectionProvider;
        /// <summary>
        /// Built from the server execution context; downloads and uploads ask it whether the
        /// space's files can be read or written directly on disk instead of over HTTP.
        /// </summary>
        private MorphServerHelper helper;
        /// <summary>
        /// The polling interval to monitor the completion of a started task.
        /// </summary>
        public TimeSpan TaskPoolingInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Creates an instance of the driver.
        /// </summary>
        public MorphServerCommandDriver(MorphServerDataConnector connector, IServerConnectionProvider provider, FSharpOption<ServerExecutionContext> serverExcecutionContext)
        {
            // The null check comes first so that reading EffectiveServerUri below cannot hit a
            // null reference.
            if (connector is null) { throw new ArgumentNullException(nameof(connector)); }
            // EffectiveServerUri is read only so that it throws now and not at the first command;
            // its value is discarded.
            try
            {
                // check Shared Connector URI is valid
                _ = connector.EffectiveServerUri;
            }
            catch (Exception ex)
            {
                // Any failure to compute the address is wrapped, with the original exception kept
                // as the inner exception.
                throw new Exception("Could not compute a valid MorphServer server address according to the settings of the connector.", ex);
            }
            // Fields are assigned only after validation, so a constructor that throws leaves no
            // half-set driver.
            this.connector = connector;
            serverConnectionProvider = provider;
            // The execution context is an F# option and may be None; the helper receives it as it
            // is.
            this.helper = new MorphServerHelper(serverExcecutionContext);
        }

        /// <summary>
        /// Deletes a Shared Connector folder.
        /// </summary>
        public async Task DeleteFolderAsync(MorphServerCommandDeleteFolder command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            // Cancellation is checked before any parameter is evaluated or any network call is
            // made.
            cancellationToken.ThrowIfCancellationRequested();

            // GetTextValue resolves the configured value against the module parameters and the
            // action's first input, so the path can come from a parameter and not only from
            // literal text.
            string folderPath = command.ServerFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // A blank path is rejected before a connection is opened.
            if (string.IsNullOrWhiteSpace(folderPath)) { throw new Exception("The folder path to delete is empty. Please provide a valid folder path."); }

            // Each command asks the provider for the connection that matches this connector's spec
            // instead of keeping one in a field.
            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // The final flag is true only when the command's FolderNotFoundOption equals
            // FolderConflictOption.HaltProjectExecution; any other option passes false.
            await connection.ApiClient.SpaceDeleteFolderAsync(connection.ApiSession, connection.SpaceName, folderPath, command.FolderNotFoundOption == FolderConflictOption.HaltProjectExecution, cancellationToken);
        }

        /// <summary>
        /// Creates a Shared Connector folder.
        /// </summary>
        public async Task CreateFolderAsync(MorphServerCommandCreateFolder command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            cancellationToken.ThrowIfCancellationRequested();

            // The parent path is not checked and may be empty; only the folder name must be
            // non-blank.
            string parentFolderPath = command.ParentFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            string folderName = command.FolderName.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            if (string.IsNullOrWhiteSpace(folderName)) { throw new Exception("The name of the folder to create is empty. Please provide a valid folder name."); }

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // The final flag is true only when FolderAlreadyExistsOption is HaltProjectExecution.
            await connection.ApiClient.SpaceCreateFolderAsync(connection.ApiSession, connection.SpaceName, parentFolderPath, folderName, command.FolderAlreadyExistsOption == FolderConflictOption.HaltProjectExecution, cancellationToken);
        }

        /// <summary>
        /// Renames a Shared Connector folder.
        /// </summary>
        public async Task RenameFolderAsync(MorphServerCommandRenameFolder command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            cancellationToken.ThrowIfCancellationRequested();

            // The source is one full path; the API needs its parent directory and its last name
            // apart, so it is split below.
            string fromPath = command.TargetFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            string toName = command.NewName.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            if (string.IsNullOrWhiteSpace(toName)) { throw new Exception("The name of the folder to create is empty. Please provide a valid folder name."); }
            if (string.IsNullOrWhiteSpace(fromPath)) { throw new Exception("The source folder path is empty; please provide a valid folder path."); }

            // Path.GetDirectoryName and Path.GetFileName split at the last separator; for "/a/b/c"
            // the folder name is "c" and the directory is the part before it.
            string directoryPath = Path.GetDirectoryName(fromPath);
            string fromName = Path.GetFileName(fromPath);

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // The final flag is true only when FolderNotFoundOption is None.
            await connection.ApiClient.SpaceRenameFolderAsync(connection.ApiSession, connection.SpaceName, directoryPath, fromName, toName, command.FolderNotFoundOption == FolderNotFoundOption.None, cancellationToken);
        }

        /// <summary>
        /// Renames a Shared Connector file.
        /// </summary>
        public async Task RenameFileAsync(MorphServerCommandRenameFile command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            cancellationToken.ThrowIfCancellationRequested();

            // For example, fromPath "docs/report.csv" with newName "final.csv" gives fileName
            // "report.csv", directoryPath "docs" and toPath "docs" combined with "final.csv".
            string fromPath = command.OldFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            string fileName = Path.GetFileName(fromPath);
            // A path with no directory part gives null here, and it is replaced by an empty string
            // so that Path.Combine and the API get a value.
            string directoryPath = Path.GetDirectoryName(fromPath) ?? string.Empty;
            string newName = command.NewName.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            string toPath = Path.Combine(directoryPath, newName);
            // The finally block reads both of these. An empty replacedFilePath means nothing was
            // renamed aside, and renamed becomes true only after the main rename has returned.
            string replacedFilePath = string.Empty;
            bool renamed = false;

            // Both names are checked before any connection is opened.
            if (string.IsNullOrWhiteSpace(newName) || string.IsNullOrWhiteSpace(fileName)) { throw new Exception("New or original file name is empty; please provide a valid file name."); }

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // The outer try/finally restores or removes the file that was renamed aside; the inner
            // try only deals with not-found errors from the server.
            try
            {
                try
                {
                    // Existence is checked up front only in halt mode. In the other modes a
                    // missing source shows up as MorphApiNotFoundException from the rename and is
                    // handled in the catch below.
                    if (command.FileNotFoundOption == FileNotFoundOption.HaltProjectExecution)
                    {
                        bool fileExists = await connection.ApiClient.SpaceFileExistsAsync(connection.ApiSession, connection.SpaceName, fromPath, cancellationToken);
                        if (!fileExists) { throw new Exception($"The file {fromPath} does not exist."); }
                    }

                    // The comparison ignores case, so renaming "Report.csv" to "report.csv"
                    // returns without a server call. It runs after the existence check, so a
                    // missing source still halts first.
                    if (fileName.Equals(newName, StringComparison.OrdinalIgnoreCase)) { return; }

                    // In halt mode the target is not looked up here, so a clash with an existing
                    // target is left to the server's rename call.
                    if (command.FileExistsOption != FileExistsOption.HaltProjectExecution)
                    {
                        bool targetFileExists = await connection.ApiClient.SpaceFileExistsAsync(connection.ApiSession, connection.SpaceName, toPath, cancellationToken);
                        if (targetFileExists)
                        {
                            // DoNothing returns and leaves both files as they are; Overwrite moves
                            // the existing target aside. Since halt mode never reaches this
                            // switch, any other value throws.
                            switch (command.FileExistsOption)
                            {
                                case FileExistsOption.DoNothing:
                                    return;
                                case FileExistsOption.Overwrite:
                                    {
                                        // The file already at the target name is renamed aside
                                        // first, not deleted. The name is the new name plus a
                                        // timestamp and a GUID, for example
                                        // "report.csv_20240101120000_<32 hex digits>", so it
                                        // cannot clash with another file in the folder. The
                                        // finally block deletes it once the rename is done.
                                        string replacedFileName = $"{newName}_{DateTime.Now:yyyyMMddHHmmss}_{Guid.NewGuid():N}";
                                        // The existing target is renamed within the same
                                        // directory, so the source can take its name next.
                                        await connection.ApiClient.SpaceRenameFileAsync(connection.ApiSession, connection.SpaceName, directoryPath, newName, replacedFileName, cancellationToken);
                                        // This is set only after the rename aside has succeeded,
                                        // so the finally block never acts on a file that was not
                                        // moved.
                                        replacedFilePath = Path.Combine(directoryPath, replacedFileName);
                                        break;
                                    }
                                default:
                                    // This is reached only by FileExistsOption values other than
                                    // DoNothing and Overwrite.
                                    throw new ArgumentException("Unexpected file exists option.");
                            }
                        }
                    }

                    // The rename itself: directoryPath/fileName becomes directoryPath/newName.
                    await connection.ApiClient.SpaceRenameFileAsync(connection.ApiSession, connection.SpaceName, directoryPath, fileName, newName, cancellationToken);
                    // If this line is never reached, the finally block gives the aside file its
                    // old name back.
                    renamed = true;
                }
                catch (MorphApiNotFoundException)
                {
                    // A not-found error is swallowed only when FileNotFoundOption is None, which
                    // ends the command quietly; any other option rethrows it with its original
                    // stack.
                    if (command.FileNotFoundOption != FileNotFoundOption.None) { throw; }
                }
            }
            finally
            {
                // replacedFilePath is set only after the old target has been renamed aside. It is
                // deleted only once the source rename has succeeded; otherwise it gets its name back.
                if (!string.IsNullOrWhiteSpace(replacedFilePath))
                {
                    if (renamed)
                    {
                        // This runs only after a successful rename, so the old target is removed
                        // once its name belongs to the renamed file.
                        await connection.ApiClient.SpaceDeleteFileAsync(connection.ApiSession, connection.SpaceName, replacedFilePath, cancellationToken);
                    }
                    else
                    {
                        // CancellationToken.None is used so that the file can still be restored
                        // when cancellation of the command's token caused the failure.
                        await connection.ApiClient.SpaceRenameFileAsync(connection.ApiSession, connection.SpaceName, directoryPath, Path.GetFileName(replacedFilePath), newName, CancellationToken.None);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a file from a Shared Connector.
        /// </summary>
        public async Task DeleteFileAsync(MorphServerCommandDeleteFile command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            cancellationToken.ThrowIfCancellationRequested();

            string serverFilePath = command.ServerFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // A blank path is rejected before a connection is opened.
            if (string.IsNullOrWhiteSpace(serverFilePath)) { throw new Exception("The file path to delete is empty. Please provide a valid file path."); }

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // None skips the check and goes straight to the delete. HaltProjectExecution first
            // checks that the file exists and throws if it does not. Any other value throws.
            switch (command.FileNotFoundOption)
            {
                case FileNotFoundOption.None:
                    break;
                case FileNotFoundOption.HaltProjectExecution:
                    bool fileExists = await connection.ApiClient.SpaceFileExistsAsync(connection.ApiSession, connection.SpaceName, serverFilePath, cancellationToken);
                    // The message joins the space name and the path with "/", for example
                    // "MySpace/data/a.csv".
                    if (!fileExists) { throw new Exception($"Failed to delete file {connection.SpaceName}/{serverFilePath}: the file does not exist."); }
                    break;
                default:
                    throw new InvalidOperationException($"Unexpected file exists option: {command.FileNotFoundOption}.");
            }
            // In halt mode the delete follows a check that the file exists; with None, what
            // happens for a missing file depends on the server call.
            await connection.ApiClient.SpaceDeleteFileAsync(connection.ApiSession, connection.SpaceName, serverFilePath, cancellationToken);
        }

        /// <summary>
        /// Tests the connectivity of the Shared Connector.
        /// </summary>
        public async Task TestConnectionAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Getting the connection is already part of the test, so a provider failure also
            // counts as a failed test.
            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // The space status is requested only to check the round trip. Its value is discarded,
            // and any exception from the call becomes the test's failure.
            _ = await connection.ApiClient.GetSpaceStatusAsync(connection.ApiSession, connection.SpaceName, cancellationToken);
        }

        /// <summary>
        /// Lists all tasks in a Shared Connector folder.
        /// </summary>
        public async Task<Field[]> TaskListAsync(MorphServerCommandListTasks command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(project);
            cancellationToken.ThrowIfCancellationRequested();

            // 28 named columns, one ProtoColumn each, keyed by name. The loop appends one value to
            // every column for each task, so all columns keep the same length.
            Dictionary<String, ProtoColumn> protoColumns = new []{"TaskId", "TaskName", "TaskDescription", "TaskNote", "TaskLink", "TaskLinkLabel", "Enabled", "Draft", "PublishedId", "PublishedName", "PublishedBy", "PublishedAt", "IsScheduled", "IsSubscribed", "Cleanup", "MemoryLimited", "ProjectPath", "AllowedDatasetNames", "TaskTags", "Security", "Directive", "UserDescription", "PublishedVersion", "Inputs", "OutputsVariables", "OutputsDatasets", "OutputsDashboards", "OutputsFiles"}
                .ToDictionary(a => a, a => new ProtoColumn(a));

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // All tasks of the space are listed in one call; the command's own settings are not
            // used in the request.
            var result = await connection.ApiClient.SpaceTaskListTasksAsync(connection.ApiSession, connection.SpaceName, cancellationToken);

            // Every item is a SpaceTasksListItem and is cast to SpaceTasksListItemWithConfiguration. An
            // item of another type makes the listing throw InvalidCastException.
            foreach (var task in result.Items)
            {
                ((ColumnAssembler)protoColumns["TaskId"]).Add(task.Id.ToString());
                ((ColumnAssembler)protoColumns["TaskName"]).Add(task.Name);
                ((ColumnAssembler)protoColumns["TaskDescription"]).Add(task.Description);
                ((ColumnAssembler)protoColumns["TaskNote"]).Add(task.Note);
                ((ColumnAssembler)protoColumns["TaskLink"]).Add(task.DocumentationLink.Url);
                ((ColumnAssembler)protoColumns["TaskLinkLabel"]).Add(task.DocumentationLink.Label);

                ((ColumnAssembler)protoColumns["Enabled"]).Add(task.Enabled);
                ((ColumnAssembler)protoColumns["Draft"]).Add(task.IsDraft);
                ((ColumnAssembler)protoColumns["PublishedId"]).Add(task.PublishedId.ToString());
                ((ColumnAssembler)protoColumns["PublishedName"]).Add(task.PublishedName);
                ((ColumnAssembler)protoColumns["PublishedBy"]).Add(task.PublishedBy.ToString());
                ((ColumnAssembler)protoColumns["PublishedAt"]).Add(task.PublishedAt.ToString());
                ((ColumnAssembler)protoColumns["IsScheduled"]).Add(task.IsScheduled);

                ((ColumnAssembler)protoColumns["IsSubscribed"]).Add(task.IsSubscribed);

                ((ColumnAssembler)protoColumns["Cleanup"]).Add(task.Cleanup == null ? null : task.Cleanup.Type.ToString());
                ((ColumnAssembler)protoColumns["MemoryLimited"]).Add(task.MemoryLimited == null ? null : task.MemoryLimited.Max.HasValue);

                ((ColumnAssembler)protoColumns["ProjectPath"]).Add("");
                ((ColumnAssembler)protoColumns["AllowedDatasetNames"]).Add(String.Join(",", task.AllowedDatasetNames));
                ((ColumnAssembler)protoColumns["TaskTags"]).Add(String.Join(",", task.Tags.Select(a => a.Id.ToString())));
                ((ColumnAssembler)protoColumns["Security"]).Add(task.Security is null ? string.Empty : StringUtil.SerializeJson(task.Security));

                ((ColumnAssembler)protoColumns["Directive"]).Add(((SpaceTasksListItemWithConfiguration)task).Directive);
                ((ColumnAssembler)protoColumns["UserDescription"]).Add(((SpaceTasksListItemWithConfiguration)task).UserDescription);
                ((ColumnAssembler)protoColumns["PublishedVersion"]).Add(((SpaceTasksListItemWithConfiguration)task).PublishedVersion);

                ((ColumnAssembler)protoColumns["Inputs"]).Add(((SpaceTasksListItemWithConfiguration)task).Inputs.Length);
                ((ColumnAssembler)protoColumns["OutputsVariables"]).Add(((SpaceTasksListItemWithConfiguration)task).Outputs.Variables.Length);
                ((ColumnAssembler)protoColumns["OutputsDatasets"]).Add(((SpaceTasksListItemWithConfiguration)task).Outputs.Datasets.Length);
                ((ColumnAssembler)protoColumns["OutputsDashboards"]).Add(((SpaceTasksListItemWithConfiguration)task).Outputs.Dashboards.Length);
                ((ColumnAssembler)protoColumns["OutputsFiles"]).Add(((SpaceTasksListItemWithConfiguration)task).Outputs.Files.Length);
            }

            // Each task becomes one row. Cleanup holds the cleanup type or null, and MemoryLimited
            // holds whether a maximum is set or null. ProjectPath is always "". Dataset names and
            // tag ids are joined with commas, so tags 3 and 7 give "3,7". Security is JSON or "",
            // and the input and output columns hold array counts. No tasks gives columns with no
            // rows.
            return DatasetModule.FromProtoColumns(protoColumns.Values.OfType<IProtoColumn>().ToArray());
        }

        
        /// <summary>
        /// Lists all files in a Shared Connector folder.
        /// </summary>
        public async Task<Field[]> FileListAsync(MorphServerCommandListFiles command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(project);
            cancellationToken.ThrowIfCancellationRequested();

            // The path is resolved and then normalized, so "\reports\daily " becomes
            // "/reports/daily/" and an empty value becomes "/".
            string folderPath = command.FolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            folderPath = this.NormalizeSpaceFolderPath(folderPath);
            // Each selected FileColumn is paired with a builder named by its enum description, so
            // the order of the command's columns is the order of the output columns.
            var columns = command.Columns.Select(a => (a, new ColumnBuilder(a.GetEnumDescription()))).ToArray();

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // Browsing returns one folder level: the files and folders directly inside folderPath.
            SpaceBrowsingInfo info = await connection.ApiClient.SpaceBrowseAsync(connection.ApiSession, connection.SpaceName, folderPath, cancellationToken);
            if (info is null) { throw new Exception("Shared connector did not return the requested folder."); }

            // Only the files are read here; subfolders are ignored, and FoldersListAsync lists
            // them.
            foreach (var item in info.Files)
            {
                // Cancellation is checked once per row, so a long listing stops between rows.
                cancellationToken.ThrowIfCancellationRequested();
                // The normalized path ends in "/", so FileNameWithPath becomes for example
                // "/reports/daily/a.csv".
                MorphServerCommandDriver.AddFileRow(folderPath, item, columns);
            }
            return DatasetModule.FromColumnBuilders(columns.Select(a => a.Item2).ToArray());
        }

        /// <summary>
        /// Lists all files in a Shared Connector folder and all its subfolders.
        /// </summary>
        public async Task<Field[]> FindFilesRecursivelyAsync(MorphServerCommandFindFilesRecursively command, Project project, CancellationToken cancellationToken)
        {
            // Created up front so the loop condition after the first page can read it; each page
            // replaces it.
            SpaceFilesQuickSearchResponse info = new ();
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(project);
            cancellationToken.ThrowIfCancellationRequested();

            string folderPath = command.TargetFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            folderPath = this.NormalizeSpaceFolderPath(folderPath);
            // The search text is resolved once, but the extension filter below is resolved again
            // on every page.
            string searchText = command.SearchFileNamesTerms.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);

            // The recursive search always produces these five columns in this order, whatever
            // columns the command has.
            var columns = new FileColumnCollection()
            {
                FileColumn.FileNameWithPath,
                FileColumn.FileName,
                FileColumn.FileExtension,
                FileColumn.Size,
                FileColumn.DateModified,
            }.Select(a => (a, new ColumnBuilder(a.GetEnumDescription()))).ToArray();

            int offset = 0;
            
            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // Results are fetched in pages of 1000 starting at offset. The offset moves forward by
            // the number of files in all returned folder groups. For example, pages of 1000
            // and 1000 files followed by one of 350 give offsets 0, 1000 and 2000.
            do
            {
                // Extensions are split on spaces with empty entries dropped; the loop below adds a
                // leading dot where it is missing, so "csv .xlsx" becomes ".csv" and ".xlsx".
                var filters = command.SearchFileExtensionTerms.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput).Split(" ", StringSplitOptions.RemoveEmptyEntries);
                for ( int i = 0; i < filters.Length; i++)
                { 
                    if (!filters[i].StartsWith("."))
                    {
                        filters[i] = filters[i].Insert(0, ".");
                    }
                }
                // An empty extension array is sent when no filter text is given.
                SpaceFilesQuickSearchRequest request = new ()
                {
                    FileExtensions = filters,
                    LookupString = searchText,
                    FolderPath = folderPath,
                };
                // The two trailing arguments are the offset and a page size of 1000.
                info = await connection.ApiClient.SpaceFilesQuickSearchAsync(connection.ApiSession, connection.SpaceName, request, cancellationToken, offset, 1000);

                // Values can be empty on the last page; the offset then stays as it is.
                if(info.Values.Length != 0)
                {
                    offset = offset + info.Values.Sum(v => v.Files.Length);
                }

                if (info is null) { throw new Exception("Shared connector did not return the requested folder."); }

                // Results come grouped by folder; each group's path is used to build the full name
                // of each of its files.
                foreach (var file in info.Values)
                {
                    foreach (var item in file.Files)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // One row is added per file found, with cells in the order of the five
                        // columns above.
                        MorphServerCommandDriver.AddSearchResultRow(file, item, columns);
                    }
                }
            }  while (info.HasMore && info.Values[0].Files.Length != 0);
            // The builders hold the rows of all pages fetched.
            return DatasetModule.FromColumnBuilders(columns.Select(a => a.Item2).ToArray());
        }

        /// <summary>
        /// Lists all folders in a Shared Connector folder.
        /// </summary>
        public async Task<Field[]> FoldersListAsync(MorphServerCommandListFolders command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(project);
            cancellationToken.ThrowIfCancellationRequested();

            string folderPath = command.FolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            folderPath = this.NormalizeSpaceFolderPath(folderPath);
            // Folder columns come from the command, in its order, each paired with a builder named
            // by its enum description.
            var columns = command.Columns.Select(a => (a, new ColumnBuilder(a.GetEnumDescription()))).ToArray();

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // The same one-level browse as the file listing, with its folders read this time.
            SpaceBrowsingInfo info = await connection.ApiClient.SpaceBrowseAsync(connection.ApiSession, connection.SpaceName, folderPath, cancellationToken);
            if (info is null) { throw new Exception("Shared connector did not return the requested folder."); }

            // Only direct subfolders are listed, without going deeper.
            foreach (var item in info.Folders)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // FolderNameWithPath is the normalized path plus the name, for example "/reports/"
                // + "daily".
                MorphServerCommandDriver.AddFolderRow(folderPath, item, columns);
            }
            return DatasetModule.FromColumnBuilders(columns.Select(a => a.Item2).ToArray());
        }

        /// <summary>
        /// Lists all shared connectors of the space.
        /// </summary>
        public async Task<Field[]> ConnectorsListAsync(MorphServerCommandListConnectors command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(project);
            cancellationToken.ThrowIfCancellationRequested();

            // Six named columns; each connector appends one value to each of them, so rows stay
            // aligned.
            Dictionary<String, ProtoColumn> protoColumns = new []{"Name", "DisplayName", "Note", "DocumentationLink", "DocumentationLinkLabel", "LastUpdated"}
                .ToDictionary(a => a, a => new ProtoColumn(a));

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            var result = await connection.ApiClient.SharedConnectorsGetListAsync(connection.ApiSession, connection.SpaceName, cancellationToken);
            // The list call returns a result value and not an exception on failure; an error
            // result is turned into a general exception here.
            if (result.IsError) { throw new Exception("Could not get list of shared connectors."); }

            // Connectors are sorted by connector name with the default string comparer, so the row
            // order does not depend on the server's order. LastUpdated is stored as an OLE
            // Automation date in decimal form: whole days plus the time as a fraction, so six
            // hours into a day adds .25.
            foreach (SharedConnector item in result.ResultValue.Items.OrderBy(a => a.ConnectorData.Name))
            {
                // The server item is converted to a DataConnectorBase so that its display name,
                // note and documentation link can be read.
                DataConnectorBase dataConnector = RepositoryProviderHelper.ToDataConnector(item, new DataConnectorBaseSerializer());
                ((ColumnAssembler)protoColumns["Name"]).Add(dataConnector.Name);
                ((ColumnAssembler)protoColumns["DisplayName"]).Add(dataConnector.DisplayName);
                ((ColumnAssembler)protoColumns["Note"]).Add(dataConnector.Note);
                ((ColumnAssembler)protoColumns["DocumentationLink"]).Add(dataConnector.DocumentationLink.Url);
                ((ColumnAssembler)protoColumns["DocumentationLinkLabel"]).Add(dataConnector.DocumentationLink.Label);
                ((ColumnAssembler)protoColumns["LastUpdated"]).Add((decimal)item.LastUpdated.ToOADate());
            }

            return DatasetModule.FromProtoColumns(protoColumns.Values.OfType<IProtoColumn>().ToArray());
        }

        /// <summary>
        /// Downloads a file from a Shared Connector.
        /// </summary>
        public Task DownloadFileAsync(MorphServerCommandDownloadFile command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(project);
            cancellationToken.ThrowIfCancellationRequested();

            string serverFilePath = command.ServerFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // The local folder is resolved to an absolute path against the project, while the
            // server path stays text.
            string destinationFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, command.Action.Module.Parameters, command.Action.FirstInput);
            // The real work is in the private overload, which takes the already resolved paths.
            return DownloadFileAsync(serverFilePath, destinationFolderPath, command.FileExistsOption, cancellationToken);
        }

        /// <summary>
        /// Returns the file name, where the content now is locally, and whether that copy is a
        /// temporary file the caller must delete.
        /// </summary>
        private async Task<(string FileName, string FilePath, bool IsTempFile)> TryFetchServerFileLocally(string serverPath, string localFolder, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The local folder is checked before anything is fetched into it.
            FileSystemUtil.CheckFolder(localFolder, true);
            if (serverPath is null) { throw new ArgumentNullException(nameof(serverPath)); }

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // Local mode is decided per call, using the space name and the connection.
            bool canUseLocalMode = await helper.CanOptimizeAndUseLocalFileAccessInsteadOfHttp(connection.SpaceName, connection, cancellationToken);
            if (canUseLocalMode)
            {
                // Resolution asks for read access; any result other than Ok falls through to
                // streaming over HTTP.
                ServerFileResolveResult localFileResolveResult = await helper.ResolveServerFileAsLocalFile(connection.SpaceName, serverPath, ServerSpaceFileAccessMode.Read);
                if (localFileResolveResult is ServerFileResolveResult.Ok localFileModel)
                {
                    // IsTempFile is false because the path is the server's own file, and the
                    // caller must copy it and must not delete it.
                    return (Path.GetFileName(localFileModel.fullFilePath), localFileModel.fullFilePath, false);
                }
            }

            // The temporary file is created inside the destination folder, so the final replace
            // stays within one folder.
            string tempFileName = FileSystemUtil.GetRandomTempFileNameInFolder(localFolder, string.Empty, true);
            try
            {
                // Both the local file stream and the server stream are disposed when the copy ends
                // or fails.
                using (Stream fileStream = File.Open(tempFileName, FileMode.Create))
                using (ServerStreamingData serverData = await connection.ApiClient.SpaceOpenStreamingDataAsync(connection.ApiSession, connection.SpaceName, serverPath, cancellationToken))
                {
                    // The content is copied in 8192-byte chunks, and copying stops if the token is
                    // cancelled.
                    await serverData.Stream.CopyToAsync(fileStream, 8192, cancellationToken);
                    // The returned name is the one the server reports for the streamed file, not
                    // the last part of the requested path.
                    return (serverData.FileName, tempFileName, true);
                }
            }
            catch (Exception)
            {
                // On any failure, cancellation included, the partial temporary file is removed
                // before the exception is rethrown.
                FileSystemUtil.DeleteTempFileIfExists(tempFileName, true);
                throw;
            }
        }

        private async Task DownloadFileAsync(string sourcePath, string destinationFolderPath, FileExistsOption fileExistsOption, CancellationToken cancellationToken)
        {
            if (sourcePath is null) { throw new ArgumentNullException(nameof(sourcePath)); }
            cancellationToken.ThrowIfCancellationRequested();
            FileSystemUtil.CheckFolder(destinationFolderPath, true);

            // The file is fetched before the conflict check, because the destination name depends
            // on the name the server returns.
            var (sourceFileName, localFilePath, isTempFile) = await TryFetchServerFileLocally(sourcePath, destinationFolderPath, cancellationToken);
            try
            {
                // The destination name comes from the fetched file, so a server path "in/a.csv"
                // lands as "a.csv" in the destination folder.
                string destinationFilePath = Path.Combine(destinationFolderPath, sourceFileName);
                if (File.Exists(destinationFilePath))
                {
                    // DoNothing returns without writing, and halt mode throws; in both cases the
                    // finally block still removes a temporary file. Overwrite goes on to write the
                    // file.
                    switch (fileExistsOption)
                    {
                        case FileExistsOption.DoNothing:
                            return;
                        case FileExistsOption.HaltProjectExecution:
                            throw new Exception($"The file \"{sourceFileName}\" already exists in the folder \"{destinationFolderPath}\", but the command is configured to avoid overwriting it.");
                        case FileExistsOption.Overwrite:
                            break;
                        default:
                            throw new NotImplementedException($"Unexpected: {fileExistsOption} ({nameof(FileExistsOption)} type).");
                    }
                }

                if (isTempFile)
                {
                    // The conflict has already been decided above, so the replace is told to
                    // overwrite.
                    FileSystemUtil.ReplaceTargetFileWithTempFile(destinationFilePath, localFilePath, FileExistsOptionWithRename.Overwrite, cancellationToken);
                }
                else
                {
                    // In local mode the server's file is copied and not moved, so the server keeps
                    // its file.
                    FileSystemUtil.CopyMoveFile(localFilePath, destinationFolderPath, FileCopyMoveMode.Copy, FileExistsOptionWithRename.Overwrite);
                }
            }
            finally
            {
                // Only temporary copies are deleted; a server file reached directly is never
                // removed here.
                if (isTempFile)
                {
                    FileSystemUtil.DeleteTempFileIfExists(localFilePath, true);
                }
            }
        }

        /// <summary>
        /// Uploads a file to the Shared Connector folder.
        /// </summary>
        public Task UploadFileAsync(MorphServerCommandUploadFile command, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(project);
            cancellationToken.ThrowIfCancellationRequested();

            string sourceFilePath = command.LocalFilePath.GetAbsolutePathValue(project, command.Action.Module.Parameters, command.Action.FirstInput);
            string serverFolderPath = command.ServerFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // The uploaded file keeps the name of the local file.
            string destinationFileName = Path.GetFileName(sourceFilePath);
            return UploadFileAsync(sourceFilePath, serverFolderPath, destinationFileName, command.FileExistsOption, cancellationToken);
        }

        /// <summary>
        /// Uploads a file to the Shared Connector folder.
        /// </summary>
        public async Task UploadFileAsync(string sourceFilePath, string destinationSpaceDir, string destinationFileName, FileExistsOption fileExistsOption, CancellationToken cancellationToken)
        {
            StringUtil.EnsureNonEmptyStringArgument(sourceFilePath, nameof(sourceFilePath));
            if (destinationSpaceDir is null) { throw new ArgumentNullException(nameof(destinationSpaceDir)); }
            cancellationToken.ThrowIfCancellationRequested();

            // The local source must exist before any server call is made.
            FileSystemUtil.CheckFile(sourceFilePath, true);
            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // The user must hold Administration permission on the space; otherwise the upload
            // stops before anything is checked or written on the server.
            await CheckUserHasPermissions(connection, connection.SpaceName, UserSpacePermission.Administration, cancellationToken);

            // overwrite is true only for Overwrite. In the branch where the file does not exist it
            // is passed as well, so it has no effect there.
            bool overwrite = fileExistsOption == FileExistsOption.Overwrite;
            // Server paths are combined with "/", for example "in" and "a.csv" give "in/a.csv".
            string filePath = NixBasedPathUtil.Combine(destinationSpaceDir, destinationFileName);
            // Existence is checked once before the upload, and the conflict option is applied to
            // the result of that check.
            bool fileExists = await connection.ApiClient.SpaceFileExistsAsync(connection.ApiSession, connection.SpaceName, filePath, cancellationToken);
            if (fileExists)
            {
                switch (fileExistsOption)
                {
                    case FileExistsOption.DoNothing:
                        return;
                    case FileExistsOption.HaltProjectExecution:
                        throw new Exception($"Failed to upload '{destinationFileName}' to '{destinationSpaceDir}' on '{connection.SpaceName}' because the file already exists.");
                    case FileExistsOption.Overwrite:
                        await UploadFileToServerAsync(sourceFilePath, destinationSpaceDir, destinationFileName, connection, overwrite, cancellationToken);
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected file exists option.");
                }
            }
            else
            {
                await UploadFileToServerAsync(sourceFilePath, destinationSpaceDir, destinationFileName, connection, overwrite, cancellationToken);
            }
        }

        private async Task UploadFileToServerAsync(string localSourceFilePath, string destinationFolderPath, string destFileName, IServerConnection connection, bool overwrite, CancellationToken cancellationToken)
        {
            if (connection is null) { throw new ArgumentNullException(nameof(connection)); }
            cancellationToken.ThrowIfCancellationRequested();

            // The same local-mode decision as for downloads, here for writing.
            bool canUseLocalMode = await helper.CanOptimizeAndUseLocalFileAccessInsteadOfHttp(connection.SpaceName, connection, cancellationToken);
            if (canUseLocalMode)
            {
                string serverFilePath = NixBasedPathUtil.Combine(destinationFolderPath, destFileName);
                // Resolution asks for write access; any result other than Ok falls back to the API
                // upload below.
                ServerFileResolveResult localFileResolveResult = await helper.ResolveServerFileAsLocalFile(connection.SpaceName, serverFilePath, ServerSpaceFileAccessMode.Write);
                if (localFileResolveResult is ServerFileResolveResult.Ok localFileModel)
                {
                    // With overwrite the existing file is deleted first, and File.Copy then writes
                    // to a free name.
                    if (overwrite && File.Exists(localFileModel.fullFilePath))
                    {
                        File.Delete(localFileModel.fullFilePath);
                    }
                    // File.Copy with overwrite false throws IOException if the target exists,
                    // which can only happen when the file has appeared since the caller's check.
                    File.Copy(localSourceFilePath, localFileModel.fullFilePath, overwrite);
                    return;
                }
            }

            // The HTTP path passes the same overwrite flag to the transfer utility.
            await new DataTransferUtility(connection.ApiClient, connection.ApiSession, connection.SpaceName)
                .SpaceUploadFileAsync(localSourceFilePath, destinationFolderPath, destFileName, cancellationToken, overwrite);
        }

        private async Task CheckUserHasPermissions(IServerConnection connection, string space, UserSpacePermission permission, CancellationToken cancellationToken)
        {
            if (connection is null) { throw new ArgumentNullException(nameof(connection)); }
            // Both null and empty space names are rejected.
            if (string.IsNullOrEmpty(space)) { throw new ArgumentException("the given space name is not defined", nameof(space)); }
            cancellationToken.ThrowIfCancellationRequested();

            // The permissions granted to the user come from the space status.
            SpaceStatus userPermissionResponse = await connection.ApiClient.GetSpaceStatusAsync(connection.ApiSession, connection.SpaceName, cancellationToken);
            // Holding just the required permission is enough; other permissions are not looked at.
            if (!userPermissionResponse.UserPermissions.Contains(permission))
            {
                string errString;
                // Administration gets its own message; any other permission is named in a general
                // one.
                if (permission == UserSpacePermission.Administration)
                {
                    errString = "For managing shared connectors, the user needs administrative permissions, but admin rights haven't been granted to the user '" + space + "'.";
                }
                else
                {
                    errString = $"For using the shared connector, the user needs '{permission}' permissions, but these permissions haven't been granted to the user '{space}'.";
                }
                throw new Exception(errString);
            }
        }

        /// <summary>
        /// Enables or disables a task.
        /// </summary>
        public async Task EnableDisableTaskAsync(TaskEnableDisableRequest taskEnableDisableRequest, CancellationToken cancellationToken)
        {
            if (taskEnableDisableRequest is null) { throw new ArgumentNullException(nameof(taskEnableDisableRequest)); }
            cancellationToken.ThrowIfCancellationRequested();

            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // check if the task is already in the requested state
            SpaceTask task = await connection.ApiClient.GetTaskAsync(connection.ApiSession, connection.SpaceName, taskEnableDisableRequest.TaskId, cancellationToken);
            // The message describes the task's current state and is used by both the early check
            // and the conflict handler.
            string taskAlreadyEnabledDisabled = task.Enabled ? "The task is already enabled." : "The task is already disabled.";
            // For example, an enabled task with mode Enable throws "already enabled" here when
            // IndicateDuplicateOperation is set; with any other option the request is still sent.
            if (taskEnableDisableRequest.TaskAlreadyInSameStateAction == MorphServerTaskAlreadyEnabledDisabledOption.IndicateDuplicateOperation
                && task.Enabled == (taskEnableDisableRequest.TaskMode == MorphServerTaskEnableDisableMode.Enable))
            {
                throw new Exception(taskAlreadyEnabledDisabled);
            }

            // TaskEnabled is true only for Enable mode; any other mode disables the task.
            TaskChangeModeRequest request = new TaskChangeModeRequest()
            {
                TaskEnabled = taskEnableDisableRequest.TaskMode == MorphServerTaskEnableDisableMode.Enable
            };
            try
            {
                await connection.ApiClient.TaskChangeModeAsync(connection.ApiSession, connection.SpaceName, taskEnableDisableRequest.TaskId, request, cancellationToken);
            }
            catch (MorphApiConflictException)
            {
                if (taskEnableDisableRequest.TaskAlreadyInSameStateAction == MorphServerTaskAlreadyEnabledDisabledOption.IndicateDuplicateOperation)
                {
                    throw new Exception(taskAlreadyEnabledDisabled);
                }
            }
        }

        /// <summary>
        /// Runs a task on the server.
        /// </summary>
        public async Task RunTaskAsync(MorphServerCommandRunTask command, Guid taskId, Project project, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            // The check is on command.Task, but the task that starts is the one given by taskId.
            if (command.Task is null) { throw new ArgumentNullException(nameof(command.Task)); }
            // An asynchronous run only starts the computation; its result and state are not
            // checked.
            bool awaitCompletion = !command.IsAsyncRun;

            cancellationToken.ThrowIfCancellationRequested();
            IServerConnection connection = await serverConnectionProvider.GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
            // This stays null until the start call returns, so the cancel in the finally block is
            // skipped when the start failed.
            ComputationDetailedItem computation = null;
            try
            {
                // Parameter values are resolved from the command's module parameters and first
                // input, and may be null when no parameters are set.
                StartTaskRequest request = new StartTaskRequest(taskId) { TaskParameters = BuildServerTaskParameters(command, project) };
                computation = await connection.ApiClient.StartTaskAsync(connection.ApiSession, connection.SpaceName, request, cancellationToken);
                if (awaitCompletion)
                {
                    while (true)
                    {
                        // The delay comes before each state request, so even a quick task is
                        // polled once at least one interval after it starts. Cancellation throws
                        // here, and the finally block then cancels the computation.
                        await Task.Delay(TaskPoolingInterval, cancellationToken);
                        computation = await connection.ApiClient.GetComputationDetailsAsync(connection.ApiSession, connection.SpaceName, computation.ComputationId, cancellationToken);
                        // A running computation is polled again; any other state must be Finished.
                        if (computation.State.IsRunning)
                        {
                            continue;
                        }

                        if (computation.State is not ComputationState.Finished finished)
                        {
                            throw new Exception("Unknown computation result state.");
                        }

                        // The finished state holds a token used both to read the result details
                        // and to acknowledge them.
                        WorkflowResultDetails result = await connection.ApiClient.GetWorkflowResultDetailsAsync(connection.ApiSession, connection.SpaceName, finished.ResultObtainingToken, cancellationToken);
                        try
                        {
                            // With errors and server details, the general message and a
                            // TaskException of description and location pairs are thrown together
                            // as an AggregateException; without details only the message is
                            // thrown.
                            if (result.Result == WorkflowResultCode.Errors)
                            {
                                string msg = "The task \"" + computation.ProjectDetails.ProjectName + "\" has run with errors. Please check the task logs for details.";
                                if (result.Errors.Count > 0)
                                {
                                    TaskException serverExceptionDetails = new TaskException(result.Errors.Select(a => new Error(a.Description, a.Location)).ToList());
                                    Exception ex = new Exception(msg);
                                    throw new AggregateException(ex, serverExceptionDetails);
                                }
                                throw new Exception(msg);
                            }
                            // Failed means the run ended right after starting, and gets its own
                            // message.
                            if (result.Result == WorkflowResultCode.Failed)
                            {
                                throw new Exception("The task \"" + computation.ProjectDetails.ProjectName + "\" has failed immediately after it has been started because it was misconfigured or some other problem has occurred. Please check the task logs for details.");
                            }
                            // A cancelled result counts as a failure only when this caller did not
                            // request cancellation. Any other result code ends the loop without an
                            // exception.
                            if (result.Result == WorkflowResultCode.Cancelled && !cancellationToken.IsCancellationRequested)
                            {
                                throw new Exception("The task \"" + computation.ProjectDetails.ProjectName + "\" has been cancelled as if cancellation has been requested, although cancellation was not requested. Please check the task logs for details.");
                            }
                        }
                        finally
                        {
                            // a finished computation is acknowledged only after its result has been processed
                            await connection.ApiClient.AcknowledgeWorkflowResultAsync(connection.ApiSession, connection.SpaceName, finished.ResultObtainingToken, cancellationToken);
                        }
                        // The loop ends after one finished result has been processed and
                        // acknowledged.
                        break;
                    }
                }
            }
            finally
            {
                // The computation is cancelled only when the call was waiting, a computation was
                // started, and the caller's token is cancelled.
                if (awaitCompletion && computation != null && cancellationToken.IsCancellationRequested)
                {
                    // The caller's token is already cancelled, so the cancel request gets its own
                    // 5-second token.
                    using (var cancelCts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                    {
                        await connection.ApiClient.CancelComputationAsync(connection.ApiSession, connection.SpaceName, computation.ComputationId, cancelCts.Token);
                    }
                }
            }
        }

        /// <summary>
        /// Computes the task parameters passed to the server.
        /// </summary>
        private IEnumerable<ParameterNameValue> BuildServerTaskParameters(MorphServerCommandRunTask command, Project project)
        {
            MorphServerTaskParameterCollection parameters = command.TaskParameters;
            if (parameters is null)
            {
                // Null means no parameters; it is passed on as TaskParameters in the start
                // request.
                return null;
            }
            // Select is lazy, so each value is resolved only when the sequence is enumerated.
            return parameters.Select(a => new ParameterNameValue(a.Name, a.Value.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput)));
        }

        private string NormalizeSpaceFolderPath(string path)
        {
            // Null becomes empty, and backslashes become forward slashes before trimming.
            path = path ?? string.Empty;
            path = path.Replace('\\', '/');
            // Spaces and slashes are trimmed at both ends, so " /a/b/ " becomes "a/b" and then
            // "/a/b/".
            path = path.Trim(new[] { ' ', '/' });
            if (path.Length > 0)
            {
                path = "/" + path + "/";
            }
            else
            {
                // An empty or slash-only path becomes "/", the space root.
                path = "/";
            }
            return path;
        }

        internal static void AddFileRow(string folderPrefix, SpaceFileInfo fileInfo, (FileColumn, ColumnBuilder)[] columns)
        {
            // One cell is appended to each column in column order, so every builder grows by
            // exactly one row per call.
            Array.ForEach(columns, column =>
            {
                switch (column.Item1)
                {
                    case FileColumn.FileNameWithPath:
                        // folderPrefix already ends in "/", so it is joined to the name directly.
                        column.Item2.Add(Cell.NewText(folderPrefix + fileInfo.Name));
                        return;
                    case FileColumn.FileName:
                        column.Item2.Add(Cell.NewText(fileInfo.Name));
                        return;
                    case FileColumn.FileExtension:
                        column.Item2.Add(Cell.NewText(fileInfo.Extension));
                        return;
                    case FileColumn.Size:
                        // The size is stored as a number cell in bytes.
                        column.Item2.Add(Cell.NewNumber(fileInfo.FileSizeBytes));
                        return;
                    case FileColumn.DateModified:
                        column.Item2.Add(ConverterHelper.convertDateTime(fileInfo.LastModified));
                        return;
                    default:
                        // A FileColumn value with no case here stops the whole listing.
                        throw new Exception("Didn't know what to do with the file column. May have been new column type?");
                }
            });
        }

        internal static void AddSearchResultRow(FoundSpaceFolderItem folderItem, FoundSpaceFileItem fileItem, (FileColumn, ColumnBuilder)[] columns)
        {
            // Like AddFileRow, but the path comes from the search result's folder group.
            Array.ForEach(columns, column =>
            {
                switch (column.Item1)
                {
                    case FileColumn.FileNameWithPath:
                        // The group path gets a "/" added, so "/in" and "a.csv" give "/in/a.csv".
                        column.Item2.Add(Cell.NewText(folderItem.Path + "/" + fileItem.Name));
                        return;
                    case FileColumn.FileName:
                        // Unlike AddFileRow, FileName drops the extension here, so "report.csv"
                        // gives "report".
                        column.Item2.Add(Cell.NewText(NixBasedPathUtil.GetFileNameWithoutExtension(fileItem.Name)));
                        return;
                    case FileColumn.FileExtension:
                        column.Item2.Add(Cell.NewText(fileItem.Extension));
                        return;
                    case FileColumn.Size:
                        column.Item2.Add(Cell.NewNumber(fileItem.FileSizeBytes));
                        return;
                    case FileColumn.DateModified:
                        column.Item2.Add(ConverterHelper.convertDateTime(fileItem.LastModified));
                        return;
                    default:
                        throw new Exception("Didn't know what to do with the file column. May have been new column type?");
                }
            });
        }

        /// <summary>
        /// One cell per folder column, in column order, for each folder.
        /// </summary>
        internal static void AddFolderRow(string folderPrefix, SpaceFolderInfo folderInfo, (FolderColumn, ColumnBuilder)[] columns)
        {
            Array.ForEach(columns, column =>
            {
                switch (column.Item1)
                {
                    case FolderColumn.FolderName:
                        column.Item2.Add(Cell.NewText(folderInfo.Name));
                        return;
                    case FolderColumn.FolderNameWithPath:
                        column.Item2.Add(Cell.NewText(folderPrefix + folderInfo.Name));
                        return;
                    case FolderColumn.DateModified:
                        // The folder date is stored as text from ToString, while file dates go
                        // through ConverterHelper.convertDateTime.
                        column.Item2.Add(Cell.NewText(folderInfo.LastModified.ToString()));
                        return;
                    default:
                        // A FolderColumn value with no case here stops the listing.
                        throw new Exception("Didn't know what to do with the folder column. May have been new column type?");
                }
            });
        }
    }
}

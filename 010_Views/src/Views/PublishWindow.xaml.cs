/*
 * Shows a modal dialog that publishes a project file to the selected server space and records it
 * as a catalog item. It works in two phases switched by isSelecting: first the user picks a table
 * or workflow and a catalog item, then ItemSaver edits the item details and Submit runs the
 * upload. Open must set the project before ShowDialog, because the Loaded handler reads it to fill
 * the table list. PublishAsync uploads a saved copy of the project, refreshes its file origin,
 * checks the server's task validation, then creates, updates or moves the catalog item. Static
 * fields carry the last picked item over to the next dialog opened for the same project instance.
 */
namespace Views
{
    /// <summary>
    /// Interaction logic for PublishWindow.xaml
    /// </summary>
    internal sealed partial class PublishWindow : DialogWindowBase
    {
        /// <summary>
        /// Assigned by Open through SetProject before the window is shown; LoadTableList and
        /// PublishAsync dereference it without a null check.
        /// </summary>
        private global::Morph.CSContracts.Project project;

        /// <summary>
        /// Set only while PublishAsync runs and cleared in its finally block, so OnClosing cancels
        /// an in-flight publish and does nothing otherwise.
        /// </summary>
        private global::System.Threading.CancellationTokenSource cancellationSource;

        /// <summary>
        /// Static and shared by every dialog instance; LoadTableList compares it by reference, so
        /// reopening for the same Project object restores the last picked item.
        /// </summary>
        private static global::Morph.CSContracts.Project lastProject;

        private static global::Morph.CSContracts.Catalog.CatalogItem lastCatalogItem;

        /// <summary>
        /// Starts in the selection phase; within this class it is only ever set to false, so the
        /// dialog never returns to selection once an item is picked.
        /// </summary>
        private bool isSelecting = true;

        public PublishWindow()
        {
            this.InitializeComponent();
            // Restores location and size from the same configuration entry that SaveWindowLayout
            // writes when the window closes.
            this.ReadWindowLayout();
        }

        public global::Morph.CSContracts.Project GetProject()
        {
            return this.project;
        }

        private void SetProject(global::Morph.CSContracts.Project value)
        {
            this.project = value;
        }

        protected override void OnInitialized(global::System.EventArgs e)
        {
            base.OnInitialized(e);
            base.ResizeMode = global::System.Windows.ResizeMode.CanResizeWithGrip;
            // Manual sizing keeps the restored width and height instead of letting content size
            // the window.
            base.SizeToContent = global::System.Windows.SizeToContent.Manual;
        }

        protected override void OnClosing(global::System.ComponentModel.CancelEventArgs e)
        {
            // PublishAsync catches the resulting OperationCanceledException and returns false
            // without an error dialog.
            this.cancellationSource?.Cancel();
            this.SaveWindowLayout();
            base.OnClosing(e);
        }

        private void OnLoaded(object sender, global::System.Windows.RoutedEventArgs e)
        {
            this.LoadTableList();
        }

        private void OnStateChanged(object sender, global::System.EventArgs e)
        {
            this.UpdateVisibility();
        }

        private async void OnSubmitClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            // ApplyEdits must run before PublishAsync, because PublishAsync reads the catalog item
            // and directory back from ItemSaver; the window closes only when publishing returns
            // true.
            if (this.ItemSaver.ValidateInput())
            {
                this.ItemSaver.ApplyEdits();
                if (await this.PublishAsync())
                {
                    this.Close();
                }
            }
        }

        private async void OnPublishClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            if (this.Picker.Validate())
            {
                // Workflow results need no table, so the table-selection check runs only for other
                // result types.
                if (global::Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(this.Picker.GetResultType()) || this.Tables.ValidateSelection(global::ResourceStrings.ResolveString(548546125), null))
                {
                    global::Morph.CSContracts.Catalog.CatalogItem catalogOption;
                    catalogOption = await this.Picker.PickItemAsync();
                    // A null item leaves the dialog in the selection phase with nothing changed.
                    if (catalogOption != null)
                    {
                        // A new item is prefilled from the selected table: its name, its note, the
                        // module note as long description, and one catalog field per output
                        // dataset field when the output is valid.
                        if (catalogOption.IsNew)
                        {
                            if (!global::Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(this.Picker.GetResultType()))
                            {
                                catalogOption.Name = this.GetSelectedTable().Name;
                                catalogOption.Description = this.GetSelectedTable().Note;
                                catalogOption.LongDescription = this.GetSelectedTable().Module.Note;
                                if (this.GetSelectedTable().IsOutputValid)
                                {
                                    for (int i = 0; i < this.GetSelectedTable().Output.Dataset.Fields.Length; i++)
                                    {
                                        global::Morph.FSContracts.Field field = this.GetSelectedTable().Output.Dataset.Fields[i];
                                        catalogOption.Fields.Add(new global::Morph.CSContracts.Catalog.Field(field.Name, field.MetaColumn?.Note));
                                    }
                                }
                            }

                            (catalogOption.Result as global::Morph.CSContracts.Catalog.Results.ComputedResultBase).ProjectPath = this.GetProject().FileNameWithExtension;
                        }

                        // Switching phase here and calling UpdateVisibility below hides the picker
                        // and shows ItemSaver with the action panel.
                        this.isSelecting = false;
                        this.ItemSaver.SetProject(this.GetProject());
                        this.ItemSaver.SetCatalogItem(catalogOption);
                        if (!global::Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(this.Picker.GetResultType()))
                        {
                            this.ItemSaver.SetTable(this.GetSelectedTable());
                        }

                        this.ItemSaver.SetResultType(this.Picker.GetResultType());
                        this.ItemSaver.SetAnalysisEnabled(this.Picker.IsLatestSelected());
                        // Not awaited, so item details load while the UI switches phase.
                        this.ItemSaver.LoadItemDetailsAsync();
                        this.UpdateVisibility();
                        // The item is remembered for the next dialog only when analysis is
                        // enabled, which follows Picker.IsLatestSelected; otherwise any previously
                        // remembered item is dropped.
                        lastCatalogItem = (this.ItemSaver.IsAnalysisEnabled() ? this.ItemSaver.GetCatalogItem() : null);
                        lastProject = this.ItemSaver.GetProject();
                    }
                }
            }
        }

        private void LoadTableList()
        {
            // ResultTable is an F# option, so it is unwrapped only when IsSome and passed as null
            // otherwise.
            global::Morph.CSContracts.Table resultTable = global::Morph.FSContracts.OptionExt.IsSome(this.GetProject().StartModule.ResultTable) ? this.GetProject().StartModule.ResultTable.Value : null;
            this.Tables.LoadTables(this.GetProject().StartModule.Tables, resultTable, null, null);
            // Reference equality, not value equality: a reloaded or different project instance
            // does not get the remembered item.
            if (lastCatalogItem != null && object.ReferenceEquals(lastProject, this.GetProject()))
            {
                this.Picker.SetItem(lastCatalogItem);
            }

            this.UpdateVisibility();
        }

        private global::Morph.CSContracts.Table GetSelectedTable()
        {
            return this.Tables.GetSelectedTable();
        }

        private void UpdateVisibility()
        {
            // Title, status text and table list show only while selecting a non-workflow result;
            // the picker grid and Publish button show during selection; ItemSaver and the action
            // panel show only afterwards.
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.isSelecting && !global::Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(this.Picker.GetResultType()), this.TitleText, this.StatusText, this.Tables);
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.isSelecting, this.RootGrid, this.PublishButton);
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!this.isSelecting, this.ItemSaver, this.ActionPanel);
        }

        /// <summary>
        /// Returns true only after upload, task validation and the catalog write all succeed;
        /// cancellation, a declined prompt or any exception gives false.
        /// </summary>
        private async global::System.Threading.Tasks.Task<bool> PublishAsync()
        {
            // Disabled for the whole publish; the finally block enables the panel again on every
            // exit path.
            global::Morph.Wpf.Common.Utils.WpfUtil.EnableControls(false, this.ActionPanel);
            string path = this.ItemSaver.GetPath();
            // The path is split into server folder and file name because the upload request takes
            // them separately.
            this.ItemSaver.SplitPath(out string serverFolder, out string fileName);
            string logMessage = global::ResourceStrings.ResolveString(548544746) + this.GetProject().FilePath + global::ResourceStrings.ResolveString(548544667);
            bool uploaded = false;
            try
            {
                this.cancellationSource = new global::System.Threading.CancellationTokenSource();
                global::Morph.DataDrivers.MorphServer.IServerConnection serverConnection;
                serverConnection = await global::ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(global::ServerLinkManager.GetSelectedSpaceId(), this.cancellationSource.Token);
                // An existing file needs an explicit yes; declining returns false, and the finally
                // block still restores the controls.
                if (await serverConnection.ApiClient.SpaceFileExistsAsync(serverConnection.ApiSession, serverConnection.SpaceName, path, this.cancellationSource.Token)
                    && !global::MessageDialogs.ConfirmYesNo(global::ResourceStrings.ResolveString(548544649), this))
                {
                    return false;
                }

                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Wait;
                global::Morph.CSContracts.Logging.Loggers.App.Information(logMessage);
                global::FileOriginService originService = new global::FileOriginService();
                // IdleState uploads without asking; CompletedState asks the user first; any other
                // state throws NotSupportedException, which the general catch reports as an error.
                global::ProcessingState state = await originService.CheckProjectAsync(serverConnection.ApiClient, serverConnection.ApiSession, serverConnection.SpaceName, this.GetProject().FileOrigin, global::FileOriginService.ServerContext.FromServerLink(global::ServerLinkManager.GetSelectedServerLink()), path, this.cancellationSource.Token);
                bool upload;
                if (state is global::ProcessingState.IdleState)
                {
                    upload = true;
                }
                else
                {
                    global::ProcessingState.CompletedState completed = state as global::ProcessingState.CompletedState;
                    if (completed == null)
                    {
                        throw new global::System.NotSupportedException();
                    }

                    string question = global::ResourceStrings.ResolveString(548544577);
                    if (global::Morph.FSContracts.OptionExt.IsSome(completed.GetSnapshot()))
                    {
                        global::ProcessingState.SnapshotInfo snapshot = completed.GetSnapshot().Value;
                        // The snapshot time is converted to local time and formatted with the
                        // invariant culture's long date pattern.
                        string date = snapshot.GetTimestamp().ToLocalTime().ToString(global::System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.LongDatePattern, global::System.Globalization.CultureInfo.InvariantCulture);
                        question = global::ResourceStrings.ResolveString(548546509) + snapshot.Name + global::ResourceStrings.ResolveString(548546475) + date + global::ResourceStrings.ResolveString(548546399);
                    }

                    upload = global::MessageDialogs.ConfirmYesNo(question, this);
                }

                if (upload)
                {
                    using (global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream())
                    {
                        // The project is saved into memory and the stream rewound to position
                        // zero, so the upload reads it from the start and FileSize matches the
                        // whole stream.
                        this.GetProject().SaveStream(stream, false);
                        stream.Seek(0, global::System.IO.SeekOrigin.Begin);
                        global::Morph.Server.Sdk.Model.SpaceUploadDataStreamRequest uploadRequest = new global::Morph.Server.Sdk.Model.SpaceUploadDataStreamRequest
                        {
                            DataStream = stream,
                            FileName = fileName,
                            FileSize = stream.Length,
                            OverwriteExistingFile = true,
                            ServerFolder = serverFolder
                        };
                        await serverConnection.ApiClient.SpaceUploadDataStreamAsync(serverConnection.ApiSession, serverConnection.SpaceName, uploadRequest, this.cancellationSource.Token);
                    }

                    // Set only after the upload finishes, so the catch block can pick a different
                    // error message for failures that happen after the file is already on the
                    // server.
                    uploaded = true;
                    this.GetProject().FileOrigin = await originService.FetchOriginAsync(serverConnection.ApiClient, serverConnection.ApiSession, global::FileOriginService.ServerContext.FromServerLink(global::ServerLinkManager.GetSelectedServerLink()), path, this.cancellationSource.Token);
                    // The origin now points at the server copy, so the project is flagged as
                    // changed.
                    this.GetProject().IsChanged = true;
                    // For table results, the selected table is flagged as the module's result
                    // table; the toggle runs only when it is not already flagged, so it never
                    // clears the flag.
                    if (!global::Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(this.Picker.GetResultType()) && !this.GetSelectedTable().Module.IsResultTable(this.GetSelectedTable()))
                    {
                        global::Morph.Global.WorkArea.ToggleResultTableFlag(this.GetSelectedTable());
                    }
                }

                // Reached when the user declined the snapshot prompt; nothing was uploaded.
                if (!uploaded)
                {
                    return false;
                }

                global::Morph.Server.Sdk.Model.Commands.ValidateTasksResult validateTasksResult;
                validateTasksResult = await serverConnection.ApiClient.ValidateTasksAsync(serverConnection.ApiSession, serverConnection.SpaceName, path, this.cancellationSource.Token);
                // Any failed task is logged and turned into an exception carrying the server
                // message, handled by the general catch.
                if (!global::Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(validateTasksResult.FailedTasks))
                {
                    global::Morph.CSContracts.Logging.Loggers.App.Error(global::ResourceStrings.ResolveString(548546406), validateTasksResult?.Message, logMessage);
                    throw new global::System.Exception(validateTasksResult.Message);
                }

                global::Morph.CSContracts.Catalog.CatalogItem catalogItem = this.ItemSaver.GetCatalogItem();
                global::Morph.CSContracts.Catalog.CatalogDirectory catalogDirectory = this.ItemSaver.GetDirectory();
                bool isNew = catalogItem.IsNew;
                // An existing item is moved when its parent differs from the chosen directory; a
                // null directory compares against a null id.
                bool isMoving = !isNew && catalogItem.ParentId != catalogDirectory?.Id;
                global::Microsoft.FSharp.Core.FSharpResult<global::Morph.CSContracts.Catalog.CatalogItem, global::System.Exception> result;
                if (isNew)
                {
                    // These catalog calls receive a default token rather than
                    // cancellationSource.Token, so closing the window does not cancel them.
                    result = await serverConnection.ApiClient.CatalogCreateItem(serverConnection.ApiSession, serverConnection.SpaceName, catalogItem, catalogDirectory?.Id, default);
                }
                else
                {
                    result = await serverConnection.ApiClient.CatalogUpdateItem(serverConnection.ApiSession, serverConnection.SpaceName, catalogItem, default);
                }

                if (result.IsOk)
                {
                    // Copies the server-assigned id back onto the local item before any move uses
                    // it.
                    catalogItem.Id = result.ResultValue.Id;
                    if (isMoving)
                    {
                        // The move result replaces the create or update result; on a name conflict
                        // the server is asked to change the name.
                        result = await serverConnection.ApiClient.CatalogMoveItem(serverConnection.ApiSession, serverConnection.SpaceName, catalogItem, catalogDirectory, global::Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient.OnConflict.ChangeName, default);
                    }

                    if (result.IsOk)
                    {
                        if (isMoving || isNew)
                        {
                            // New and moved items take their parent id from the last server
                            // result.
                            catalogItem.ParentId = result.ResultValue.ParentId;
                        }

                        global::System.Windows.Input.Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        throw result.ErrorValue;
                    }
                }
                else if (result.IsError)
                {
                    // Both error branches rethrow the server's exception into the general catch
                    // below.
                    throw result.ErrorValue;
                }

                global::MessageDialogs.ShowInformation(global::ResourceStrings.ResolveString(548546358), this);
                return true;
            }
            catch (global::System.OperationCanceledException)
            {
                return false;
            }
            catch (global::System.Exception exc)
            {
                // The wait cursor is cleared before the exception dialog appears.
                global::System.Windows.Input.Mouse.OverrideCursor = null;
                global::Morph.CSContracts.Logging.Loggers.App.Error(exc, logMessage);
                string errorMessage = uploaded ? global::ResourceStrings.ResolveString(548546298) : global::ResourceStrings.ResolveString(548546267);
                ExceptionDialog.ShowException(exc, errorMessage, this);
                return false;
            }
            finally
            {
                // Clears the token source so a later close does not cancel a finished operation.
                this.cancellationSource = null;
                this.UpdateVisibility();
                global::Morph.Wpf.Common.Utils.WpfUtil.EnableControls(true, this.ActionPanel);
                global::System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void ReadWindowLayout()
        {
            global::Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, global::Morph.Global.Configuration.CatalogConfiguration.GetPublishWindowLayout());
        }

        private void SaveWindowLayout()
        {
            global::Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, global::Morph.Global.Configuration.CatalogConfiguration.GetPublishWindowLayout());
        }

        /// <summary>
        /// Shows the dialog modally over the owner; the project is assigned before ShowDialog so
        /// the Loaded handler finds it.
        /// </summary>
        public static void Open(global::Morph.CSContracts.Project project, global::System.Windows.Window owner)
        {
            PublishWindow publishWindow;
            publishWindow = new PublishWindow();
            publishWindow.SetProject(project);
            publishWindow.Owner = owner;
            publishWindow.ShowDialog();
        }
    }
}

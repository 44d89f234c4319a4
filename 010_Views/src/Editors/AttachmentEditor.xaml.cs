/*
 * A WPF user control that edits one issue attachment, which may be a file path, folder path, web
 * link, catalog asset or server task reference. Setting the IssueAttachment dependency property
 * calls ApplyAttachment. ApplyAttachment records the attachment as CurrentAttachment, copies its
 * value into the matching input, and refreshes the icon, the parameter summary and which inputs
 * are visible. Text and task handlers write edits back into the bound attachment through typed
 * cast properties, so each handler relies on the attachment being of its own kind. The file and
 * folder browsers open a pooled server session before showing a dialog. Catalog asset and server
 * task attachments can have parameter values picked in a dialog, after which the summary text is
 * rebuilt.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Dtos;
using Morph.Server.Sdk.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// Interaction logic for AttachmentEditor.xaml
    /// </summary>
    internal sealed partial class AttachmentEditor : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a bound source receives values set here. Its change
        /// callback sends each new value to ApplyAttachment. WPF raises the callback only when the
        /// value itself changes, so editing fields of the same attachment object does not reapply
        /// it.
        /// </summary>
        public static readonly DependencyProperty IssueAttachmentProperty =
            DependencyProperty.Register("IssueAttachment", typeof(IssueAttachment), typeof(AttachmentEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          OnIssueAttachmentPropertyChanged));

        /// <summary>
        /// Held only for callers through GetParameters and SetParameters; nothing else in this
        /// class reads it.
        /// </summary>
        private Morph.CSContracts.Parameters.ParameterCollection ParentParameterCollection;
        /// <summary>
        /// Held only for callers through GetProject and SetProject; nothing else in this class
        /// reads it.
        /// </summary>
        private Project ParentProject;

        /// <summary>
        /// Task model for a server task attachment. ApplyAttachment and ServerTaskInput_TaskChanged
        /// set it, and SelectServerTaskParameters uses its Id to fetch the task's parameters.
        /// </summary>
        private MorphServerTask ServerTask;
        /// <summary>
        /// Replaced with a fresh source on every GetServerTaskParametersAsync call; its token goes
        /// to both the session request and the task request.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Last value passed to ApplyAttachment. Icon, visibility, browse and summary logic all
        /// type-test this field, while the typed cast properties below read the dependency property
        /// instead.
        /// </summary>
        private IssueAttachment CurrentAttachment;
        public IssueAttachment IssueAttachment { get { return (IssueAttachment)this.GetValue(AttachmentEditor.IssueAttachmentProperty); } set { this.SetValue(AttachmentEditor.IssueAttachmentProperty, value); } }

        public AttachmentEditor()
        {
            InitializeComponent();

            // The callback's argument is forwarded as the starting path of the file browser, and
            // the dialog's result string is returned.
            this.FilePathInput.Initialize(Morph.Global.GetImageSource("folder_blue.png"), "Select a file..", (d) =>
            {
                return this.ShowFileSelectorAsync(d);
            });

            this.FolderPathInput.Initialize(Morph.Global.GetImageSource("folder_blue.png"), "Select a folder..", (d) =>
            {
                return this.ShowFolderSelectorAsync(d);
            });

            // Any server task loading is stopped first. The catalog search then starts from the
            // reference's stored path, not from the callback argument. The cast property requires
            // the bound attachment to be a catalog asset reference.
            this.CatalogAssetInput.Initialize(ImageResources.LoadImage("folder_blue.png"), "Select a catalog asset..", (d) =>
            {
                this.ClearServerTaskInput();

                Tuple<string, object> catalogResults = CatalogLoader.FindFileInCatalog(this.CatalogAssetReference.Path, Window.GetWindow(this));

                if (catalogResults != null)
                {
                    // Only a CatalogItemBase result updates the reference. A null lookup result,
                    // or a second item of another type, makes the callback return null.
                    CatalogItemBase catalogItem = catalogResults.Item2 as CatalogItemBase;

                    if (catalogItem != null)
                    {
                        this.CatalogAssetReference.Id = catalogItem.Id;
                        this.CatalogAssetReference.Path = catalogItem.FullPath;
                        // Stays null when the selected item is a CatalogItemBase but not a
                        // CatalogItem; GetAttachmentIcon then falls back to the dataset icon.
                        this.CatalogAssetReference.ResultType = (catalogItem as CatalogItem)?.ResultType;
                        return this.CatalogAssetReference.Path;
                    }
                }

                return null;
            });
        }

        public Morph.CSContracts.Parameters.ParameterCollection GetParameters()
        {
            return this.ParentParameterCollection;
        }

        public void SetParameters(Morph.CSContracts.Parameters.ParameterCollection collection)
        {
            this.ParentParameterCollection = collection;
        }

        public Project GetProject()
        {
            return this.ParentProject;
        }

        public void SetProject(Project project)
        {
            this.ParentProject = project;
        }

        private static void OnIssueAttachmentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue can be null when the binding clears the property; ApplyAttachment then
            // hides every input.
            AttachmentEditor control = (AttachmentEditor)d;

            control.ApplyAttachment((IssueAttachment)e.NewValue);
        }

        private void CatalogAssetInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The icon is refreshed here because the catalog callback may have just changed
            // ResultType, and the icon for a catalog asset depends on it.
            this.ShowIcon();
        }

        private void ServerTaskInput_TextChanged(object sender, EventArgs e)
        {
        }

        private void ServerTaskInput_TaskChanged(object sender, EventArgs e)
        {
            // Only a non-null task is stored. Clearing the selection leaves the previous
            // ServerTask and the reference's Id in place.
            if (this.ServerTaskInput.GetTask() != null)
            {
                this.ServerTask = this.ServerTaskInput.GetTask();
                // The cast property requires the bound attachment to be a server task reference.
                this.ServerTaskReference.Id = this.ServerTask.Id;
            }
        }

        private void ServerTaskInput_TitleChanged(object sender, StringEventArgs e)
        {
            this.NameInput.Text = e.Value;
            // The name input is shown only for a server task reference whose name has text, so
            // visibility is recomputed after each title change.
            this.ToggleVisibility();
        }

        private void ServerTaskInput_TitleCleared(object sender, EventArgs e)
        {
            this.NameInput.Text = string.Empty;
            this.ToggleVisibility();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the attachment kind. File, folder and web link attachments have no
            // parameters, so the button does nothing for them.
            if (this.CurrentAttachment is IssueAttachment.CatalogAssetReference)
            {
                this.SelectCatalogAssetParameters();
                return;
            }

            if (this.CurrentAttachment is IssueAttachment.ServerTaskReference)
                this.SelectServerTaskParameters();
        }

        private void WebLinkInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The trimmed text is written into the bound attachment. ApplyAttachment sets text
            // only on the input that matches the attachment's kind, so the cast in
            // WebLinkReference holds when ApplyAttachment triggers this handler.
            this.WebLinkReference.Url = this.WebLinkInput.Text.Trim();
        }

        private void FilePathInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.FileReference.Path = this.FilePathInput.Text.Trim();
        }

        private void FolderPathInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.FolderReference.Path = this.FolderPathInput.Text.Trim();
        }

        private void ShowIcon()
        {
            if (this.CurrentAttachment != null)
                this.ImgIcon.Source = GetAttachmentIcon(this.CurrentAttachment);
            else
                this.ImgIcon.Source = null;
        }

        /// <summary>
        /// The icon is chosen by the attachment's runtime type. For a catalog asset, the checks on
        /// ResultType run in order and the first match wins; a null or unmatched ResultType gives
        /// the dataset icon. Any other attachment kind, or a null attachment, returns null.
        /// </summary>
        public static ImageSource GetAttachmentIcon(IssueAttachment attachment)
        {
            if (attachment is IssueAttachment.FileReference)
                return ImageResources.LoadImage("documents_blue_alt.png");
            else if (attachment is IssueAttachment.FolderReference)
                return ImageResources.LoadImage("folder_open_blue.png");
            else if (attachment is IssueAttachment.WebLinkReference)
                return ImageResources.LoadImage("globe_blue.png");
            else if (attachment is IssueAttachment.CatalogAssetReference catalogAsset)
            {
                if (catalogAsset.ResultType != null)
                {
                    if (CatalogResultBase.IsDataset(catalogAsset.ResultType.Value))
                        return ImageResources.LoadImage("database_blue.png");
                    else if (CatalogResultBase.IsUrl(catalogAsset.ResultType.Value))
                        return ImageResources.LoadImage("globe_blue.png");
                    else if (CatalogResultBase.IsWorkflow(catalogAsset.ResultType.Value))
                        return ImageResources.LoadImage("cog_blue.png");
                    else if (CatalogResultBase.IsFile(catalogAsset.ResultType.Value))
                        return ImageResources.LoadImage("documents_blue_alt.png");
                    else if (CatalogResultBase.IsRemoteFolder(catalogAsset.ResultType.Value))
                        return ImageResources.LoadImage("folder_open_blue.png");
                    else
                        return ImageResources.LoadImage("database_blue.png");
                }
                else
                    return ImageResources.LoadImage("database_blue.png");
            }
            else if (attachment is IssueAttachment.ServerTaskReference)
                return ImageResources.LoadImage("cog_blue.png");
            else
                return null;
        }

        public void ClearServerTaskInput()
        {
            this.ServerTaskInput.CancelLoading();
        }

        /// <summary>
        /// Returns false when there is no attachment. Otherwise validation goes to the input for
        /// the attachment's kind, with a kind label and the action to run. For example, a folder
        /// reference is checked by FolderPathInput with the label "RemoteFolder".
        /// </summary>
        public bool TryBrowse(Action selectParametersAction)
        {
            if (this.CurrentAttachment == null)
                return false;

            if (this.CurrentAttachment is IssueAttachment.FileReference)
                return this.FilePathInput.ValidateInput("File", false, selectParametersAction);
            else if (this.CurrentAttachment is IssueAttachment.FolderReference)
                return this.FolderPathInput.ValidateInput("RemoteFolder", false, selectParametersAction);
            else if (this.CurrentAttachment is IssueAttachment.WebLinkReference)
                return this.WebLinkInput.ValidateInput("WebLink", false, selectParametersAction);
            else if (this.CurrentAttachment is IssueAttachment.CatalogAssetReference)
                return this.CatalogAssetInput.ValidateInput("Catalog", false, selectParametersAction);
            // This line is reached only when the attachment is none of the four kinds above. A
            // server task reference is validated by its own input, and any other kind counts as
            // valid.
            return !(this.CurrentAttachment is IssueAttachment.ServerTaskReference) || this.ServerTaskInput.ValidateInput("ServerTask", selectParametersAction);
        }

        /// <summary>
        /// Does nothing unless the attachment is a catalog asset with an Id. It loads the catalog
        /// item by that Id and shows its parameters together with the values already chosen. A
        /// non-null dialog result replaces the stored values.
        /// </summary>
        private async void SelectCatalogAssetParameters()
        {
            if (this.CurrentAttachment is IssueAttachment.CatalogAssetReference catalogReference)
            {
                if (catalogReference.Id == null)
                    return;

                CatalogItem catalogTask = await CatalogItemLoader2.GetCatalogItemByIdAsync(catalogReference.Id.Value, true, false, false, true, Window.GetWindow(this));

                List<IssueAttachmentParameterValue> parameterValues = AddTaskParametersWindow.ShowParameterDialog(catalogTask.Parameters,
                    catalogReference.ParameterValues, Window.GetWindow(this));

                if (parameterValues != null)
                {
                    catalogReference.ParameterValues = parameterValues;
                    this.UpdateParameterCount();
                }
            }
        }

        private async void SelectServerTaskParameters()
        {
            if (this.CurrentAttachment is IssueAttachment.ServerTaskReference serverTask)
            {
                // ServerTask is set by ApplyAttachment for a server task reference and by a task change in the editor.
                if (this.ServerTask == null)
                    return;

                // A null result means no session was available or an error was already shown to
                // the user, so no dialog opens.
                List<TaskParameterBase> parameterInfos = await this.GetServerTaskParametersAsync(this.ServerTask);
                if (parameterInfos == null)
                    return;

                List<Morph.CSContracts.Parameters.ParameterBase> morphParameterInfos = new List<Morph.CSContracts.Parameters.ParameterBase>();

                foreach (TaskParameterBase parameterInfo in parameterInfos)
                {
                    Morph.CSContracts.Parameters.ParameterBase parameter = null;
                    // Each server parameter type is mapped to the matching Morph parameter,
                    // carrying its name and value. A calculated table gets an empty
                    // CalculatedParameter. Types without a case leave parameter null and are
                    // skipped.
                    switch (parameterInfo.ParameterType)
                    {
                        case TaskParameterType.Text:
                            parameter = new Morph.CSContracts.Parameters.TextParameter(parameterInfo.Name, parameterInfo.Value);
                            break;
                        case TaskParameterType.File:
                            parameter = new Morph.CSContracts.Parameters.FilePathParameter(parameterInfo.Name, parameterInfo.Value);
                            break;
                        case TaskParameterType.Date:
                            parameter = new Morph.CSContracts.Parameters.DateParameter(parameterInfo.Name, parameterInfo.Value);
                            break;
                        case TaskParameterType.CalculatedTable:
                            parameter = new Morph.CSContracts.Parameters.CalculatedParameter();
                            break;
                        case TaskParameterType.Folder:
                            parameter = new Morph.CSContracts.Parameters.FolderPathParameter(parameterInfo.Name, parameterInfo.Value);
                            break;
                        case TaskParameterType.CheckBox:
                            parameter = new Morph.CSContracts.Parameters.CheckBoxParameter(parameterInfo.Name, parameterInfo.Value);
                            break;
                        case TaskParameterType.FixedList:
                            parameter = new Morph.CSContracts.Parameters.FixedListParameter(parameterInfo.Name, parameterInfo.Value);
                            break;
                        case TaskParameterType.MultiChoice:
                            parameter = new Morph.CSContracts.Parameters.MultipleChoiceParameter(parameterInfo.Name, parameterInfo.Value);
                            break;
                    }

                    if (parameter != null)
                        morphParameterInfos.Add(parameter);
                }

                // The dialog starts from the values already stored on the reference. A null result
                // leaves those values and the summary unchanged.
                List<IssueAttachmentParameterValue> parameterValues = AddTaskParametersWindow.ShowParameterDialog(morphParameterInfos, serverTask.ParameterValues, Window.GetWindow(this));
                if (parameterValues != null)
                {
                    serverTask.ParameterValues = parameterValues;
                    this.UpdateParameterCount();
                }
            }
        }

        /// <summary>
        /// With three chosen values the summary reads "You have selected 3 parameters". A null or
        /// empty list, or an attachment kind without parameters, clears the summary.
        /// </summary>
        private void UpdateParameterCount()
        {
            if (this.CurrentAttachment is IssueAttachment.CatalogAssetReference catalogReference)
                this.ParameterSummary.Text = !CollectionUtil.IsListNullOrEmpty(catalogReference.ParameterValues) ? string.Format("You have selected {0} parameters", catalogReference.ParameterValues.Count) : string.Empty;
            else if (this.CurrentAttachment is IssueAttachment.ServerTaskReference taskReference)
                this.ParameterSummary.Text = !CollectionUtil.IsListNullOrEmpty(taskReference.ParameterValues) ? string.Format("You have selected {0} parameters", taskReference.ParameterValues.Count) : string.Empty;
            else
                this.ParameterSummary.Text = string.Empty;
        }

        /// <summary>
        /// Visibility follows CurrentAttachment. Exactly one value input is shown, matching the
        /// attachment's kind, and the parameter grid appears only for catalog assets and server
        /// tasks. With no attachment, the icon and every input are hidden.
        /// </summary>
        private void ToggleVisibility()
        {
            WpfUtil.SetVisibility(this.CurrentAttachment is IssueAttachment.ServerTaskReference && this.NameInput.HasText(), this.NameInput);

            if (this.CurrentAttachment != null)
            {
                WpfUtil.SetVisibility(true, this.ImgIcon);
                WpfUtil.SetVisibility((this.CurrentAttachment is IssueAttachment.FileReference), this.FilePathInput);
                WpfUtil.SetVisibility((this.CurrentAttachment is IssueAttachment.FolderReference), this.FolderPathInput);
                WpfUtil.SetVisibility((this.CurrentAttachment is IssueAttachment.WebLinkReference), this.WebLinkInput);
                WpfUtil.SetVisibility((this.CurrentAttachment is IssueAttachment.CatalogAssetReference), this.CatalogAssetInput);
                WpfUtil.SetVisibility((this.CurrentAttachment is IssueAttachment.ServerTaskReference), this.ServerTaskInput);
                WpfUtil.SetVisibility((this.CurrentAttachment is IssueAttachment.CatalogAssetReference || this.CurrentAttachment is IssueAttachment.ServerTaskReference), this.ParameterGrid);
            }
            else
                WpfUtil.SetVisibility(false, this.ImgIcon, this.FilePathInput, this.FolderPathInput, this.WebLinkInput, this.CatalogAssetInput, this.ServerTaskInput, this.ParameterGrid);
        }

        /// <summary>
        /// The browse context is built inside the session scope, and the dialog is shown after the
        /// scope is disposed. A missing session gives an empty string. Errors are flattened, shown
        /// in a message, and also give an empty string.
        /// </summary>
        private async Task<string> ShowFileSelectorAsync(string path)
        {
            try
            {
                BrowseContext browseContext = null;

                // Open session to server
                using (SessionScope.Begin())
                {
                    IPooledSession session = await ServerSessionHub.Instance().GetOrOpenSessionAsync(ServerLinkManager.Instance(), CancellationToken.None);

                    if (session == null)
                    {
                        return string.Empty;
                    }

                    // The boolean flag is true here and false in the folder browser; this flag and
                    // one ShowDialog argument are the only differences between the two methods.
                    browseContext = new BrowseContext(session.Connector, session.ApiClient, session.Session, true, null);
                }

                // Show browse file dialog
                if (browseContext != null)
                {
                    return FileBrowserDialog.ShowDialog(browseContext, path, null, null, null, false, true, false, string.Empty, Window.GetWindow(this));
                }
            }
            catch (Exception ex)
            {
                ex = HelperUtil.FlattenException(ex, null);
                DialogHelper.Show("Error Occurred : " + ex.Message, Window.GetWindow(this));
            }

            return string.Empty;
        }

        /// <summary>
        /// Mirrors ShowFileSelectorAsync. It differs only in the BrowseContext flag and the seventh
        /// ShowDialog argument, both false here.
        /// </summary>
        private async Task<string> ShowFolderSelectorAsync(string remotePath)
        {
            try
            {
                BrowseContext browseContext = null;

                // Open session to Morph server
                using (SessionScope.Begin())
                {
                    IPooledSession session = await ServerSessionHub.Instance().GetOrOpenSessionAsync(ServerLinkManager.Instance(), CancellationToken.None);

                    if (session == null)
                    {
                        return string.Empty;
                    }

                    browseContext = new BrowseContext(session.Connector, session.ApiClient, session.Session, false, null);
                }

                // Show browse folder dialog
                if (browseContext != null)
                {
                    return FileBrowserDialog.ShowDialog(browseContext, remotePath, null, null, null, false, false, false, string.Empty, Window.GetWindow(this));
                }
            }
            catch (Exception ex)
            {
                ex = HelperUtil.FlattenException(ex, null);
                DialogHelper.Show("Error Occurred : " + ex.Message, Window.GetWindow(this));
            }

            return string.Empty;
        }

        /// <summary>
        /// Opens or reuses a pooled session, fetches the task by the model's Id, and returns that
        /// task's parameter list. A missing session or any exception returns null, and an exception
        /// is also shown to the user.
        /// </summary>
        public async Task<List<TaskParameterBase>> GetServerTaskParametersAsync(MorphServerTask taskModel)
        {
            try
            {
                using (SessionScope.Begin())
                {
                    this.CancellationTokenSource = new CancellationTokenSource();

                    IPooledSession session = await ServerSessionHub.Instance().GetOrOpenSessionAsync(ServerLinkManager.Instance(), this.CancellationTokenSource.Token);
                    if (session == null)
                        return null;

                    // The session's API client must be a MorphServerApiClient, because the task
                    // fetch is called through an explicit cast.
                    SpaceTask remoteModel = await ((MorphServerApiClient)session.ApiClient).GetTaskAsync(session.Session, taskModel.Id, this.CancellationTokenSource.Token);
                    return remoteModel.TaskParameters;
                }
            }
            catch (Exception ex)
            {
                ex = HelperUtil.FlattenException(ex, null);
                DialogHelper.Show("Error Occurred : " + ex.Message, Window.GetWindow(this));
            }
            return null;
        }

        /// <summary>
        /// These are typed views of the dependency property value. Each explicit cast throws
        /// InvalidCastException if the attachment is of another kind, so each view is used only by
        /// handlers for its own kind.
        /// </summary>
        private IssueAttachment.CatalogAssetReference CatalogAssetReference { get { return (IssueAttachment.CatalogAssetReference)this.IssueAttachment; } }
        private IssueAttachment.FileReference FileReference { get { return (IssueAttachment.FileReference)this.IssueAttachment; } }
        private IssueAttachment.FolderReference FolderReference { get { return (IssueAttachment.FolderReference)this.IssueAttachment; } }
        private IssueAttachment.WebLinkReference WebLinkReference { get { return (IssueAttachment.WebLinkReference)this.IssueAttachment; } }
        private IssueAttachment.ServerTaskReference ServerTaskReference { get { return (IssueAttachment.ServerTaskReference)this.IssueAttachment; } }

        /// <summary>
        /// Only the input that matches the attachment's kind receives text, so the other inputs'
        /// text handlers are not triggered with a mismatched attachment.
        /// </summary>
        public void ApplyAttachment(IssueAttachment attachment)
        {
            this.CurrentAttachment = attachment;

            if (this.CurrentAttachment is IssueAttachment.FileReference fileReference)
                this.FilePathInput.Text = fileReference.Path;
            else if (this.CurrentAttachment is IssueAttachment.FolderReference folderReference)
                this.FolderPathInput.Text = folderReference.Path;
            else if (this.CurrentAttachment is IssueAttachment.WebLinkReference webLinkReference)
                this.WebLinkInput.Text = webLinkReference.Url;
            else if (this.CurrentAttachment is IssueAttachment.CatalogAssetReference catalogItem)
                this.CatalogAssetInput.Text = catalogItem.DisplayName;
            else if (this.CurrentAttachment is IssueAttachment.ServerTaskReference serverTask)
            {
                // An empty Guid gives a blank task model rather than one built from the stored Id
                // and display name.
                this.ServerTask = serverTask.Id != Guid.Empty ? new MorphServerTask(serverTask.Id, serverTask.DisplayName, string.Empty) : new MorphServerTask();

                this.ServerTaskInput.SetTask(this.ServerTask);
                // Neither this call nor LoadTaskListAsync is awaited here, so ApplyAttachment goes
                // on to refresh the view before they finish.
                this.ServerTaskInput.AcquireSessionAsync(ServerLinkManager.Instance().CreateConnector());
                this.ServerTaskInput.LoadTaskListAsync();
            }

            // These refreshes run for every kind and for null, so switching attachments always
            // resets the icon, the summary and which inputs are shown.
            this.ShowIcon();
            this.UpdateParameterCount();
            this.ToggleVisibility();
        }
    }
}

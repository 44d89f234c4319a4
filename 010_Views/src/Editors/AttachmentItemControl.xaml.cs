/*
 * Edits one issue attachment by showing only the editor that fits its type: server file path,
 * server folder path, URL, catalog asset or server task output. Setting the IssueAttachment
 * dependency property, or calling ApplyAttachment, stores the attachment and loads its value into
 * that editor. It then refreshes the preview icon, the parameter summary and which controls are
 * visible. Edits in the child editors and accepted parameter dialogs raise IssueAttachmentUpdated,
 * and dialog results are written into the stored attachment object itself. DataConnector supplies
 * the server session used by the browse callbacks and the server task picker, and SetMetaDataset
 * expects an attachment to be applied first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using Constants = Morph.Global.Constants;

namespace Editors
{
    internal sealed partial class AttachmentItemControl
    {

        /// <summary>
        /// Held only to be handed back through GetParameters, which passes it to the catalog asset
        /// parameter dialog.
        /// </summary>
        private ParameterCollection myProjectParameters;
        private Project myProject;
        private MetaDataset myMetaDataset;
        private MorphServerDataConnector myDataConnector;

        /// <summary>
        /// The attachment being edited, set only by ApplyAttachment. The parameter dialogs replace
        /// its parameter lists in place, so the caller's object sees those edits.
        /// </summary>
        private IssueAttachmentDefinition myIssueAttachment;

        /// <summary>
        /// Backing delegate for IssueAttachmentUpdated. It is changed only through the
        /// compare-and-swap loops below and is null while there are no handlers.
        /// </summary>
        private EventHandler myIssueAttachmentUpdatedEvent;
        public event EventHandler IssueAttachmentUpdated
        {
            add
            {
                // Delegates are immutable, so each loop builds a new combined delegate from a
                // snapshot. It stores that delegate only if the field still holds the snapshot. If
                // another thread swapped it first, CompareExchange returns that newer value and
                // the loop retries with it, so no concurrent subscription is lost.
                var initialHandler = myIssueAttachmentUpdatedEvent; 
                EventHandler newHandler;
                EventHandler comparandHandler; 
                do
                {
                    comparandHandler = initialHandler; 
                    newHandler = (EventHandler)Delegate.Combine(comparandHandler, value); 
                    initialHandler = Interlocked.CompareExchange(ref myIssueAttachmentUpdatedEvent, newHandler, comparandHandler);
                } while (initialHandler != comparandHandler); 
            }
            remove
            {
                var initialHandler = myIssueAttachmentUpdatedEvent; 
                EventHandler newHandler;
                EventHandler comparandHandler; 
                do
                {
                    comparandHandler = initialHandler; 
                    // Delegate.Remove returns null once the last handler is gone, leaving the
                    // field null again.
                    newHandler = (EventHandler)Delegate.Remove(comparandHandler, value); 
                    initialHandler = Interlocked.CompareExchange(ref myIssueAttachmentUpdatedEvent, newHandler, comparandHandler);
                } while (initialHandler != comparandHandler); 
            }
        }
        protected void OnChanged(EventArgs e)
        {
            // The field is read once by ?.Invoke, so a concurrent removal cannot null it between
            // the check and the call.
            myIssueAttachmentUpdatedEvent?.Invoke(this, e);
        }

      

        /// <summary>
        /// InitializeComponent must run first because the editors are created by the XAML. File and
        /// folder editors get browse buttons that call BrowseFileAsync and BrowseFolderAsync with
        /// the current path.
        /// </summary>
        public AttachmentItemControl()
        {
            InitializeComponent();
            filePathEditor.Initialize();
            filePathEditor.EnableBrowsing(Morph.Global.GetImageSource(Constants.BROWSE_IMAGE),
                Strings.Wizard_Message_SelectServerFile, BrowseFileAsync);
            folderPathEditor.Initialize();
            folderPathEditor.EnableBrowsing(Morph.Global.GetImageSource(Constants.BROWSE_IMAGE),
                Strings.Wizard_Message_SelectServerFolder, BrowseFolderAsync);
            urlEditor.Initialize();
            // Runs the DataConnector setter so the path editors start marked as having no
            // connector.
            DataConnector = null;
        }


        /// <summary>
        /// Binds two-way by default, so a plain binding in XAML writes changes back to the source.
        /// WPF calls OnIssueAttachmentPropertyChanged only when the effective value changes.
        /// </summary>
        public static readonly DependencyProperty IssueAttachmentProperty = DependencyProperty.Register(
            nameof(IssueAttachment),
            typeof (IssueAttachmentDefinition),
            typeof (AttachmentItemControl),
            new FrameworkPropertyMetadata(default(IssueAttachmentDefinition),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIssueAttachmentPropertyChanged));


        public ParameterCollection GetParameters()
        {
            return myProjectParameters;
        }

        public void SetParameters(ParameterCollection value)
        {
            myProjectParameters = value;
        }

        public Project GetProject()
        {
            return myProject;
        }

        public void SetProject(Project value)
        {
            myProject = value;
        }

        private void FilePathEditor_TextChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void FolderPathEditor_TextChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void UrlEditor_TextChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The icon is refreshed before notifying, because for catalog references it depends on the
        /// asset's result type.
        /// </summary>
        private void AssetPicker_AssetChanged(object sender, EventArgs e)
        {
            UpdateAttachmentIcon();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Loading a task only refreshes the icon. It raises no change event, since nothing was
        /// edited.
        /// </summary>
        private void ServerTaskPicker_TaskLoaded(object sender, EventArgs e)
        {
            UpdateAttachmentIcon();
        }

        private void ServerTaskPicker_TaskChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void ServerTaskPicker_ParametersChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// SetControlVisibiltity shows textBox only when it holds a message and the attachment is a
        /// server task output.
        /// </summary>
        private void ServerTaskPicker_MessageRaised(object sender, StringEventArgs e)
        {
            textBox.Text = e.Value;
            SetControlVisibiltity();
        }

        private void ServerTaskPicker_MessageCleared(object sender, EventArgs e)
        {
            textBox.Text = string.Empty;
            SetControlVisibiltity();
        }

        /// <summary>
        /// Only catalog references and server task outputs have editable parameters, so other types
        /// do nothing here.
        /// </summary>
        private void MyButton_Click(object sender, RoutedEventArgs e)
        {
            if (myIssueAttachment.Type == IssueAttachmentType.CatalogReference)
            {
                EditCatalogResult();
            }
            else if (myIssueAttachment.Type == IssueAttachmentType.ServerTaskOutput)
            {
                EditServerTaskResult();
            }
        }

        /// <summary>
        /// The dialog returns null when cancelled, and then the attachment, the summary and
        /// listeners are left untouched. With no asset picked, no dialog opens.
        /// </summary>
        private void EditCatalogResult()
        {
            if (assetPicker.Asset != null)
            {
                var newParams = CatalogAssetParametersDialog.ShowDialog(assetPicker.Asset,
                    myIssueAttachment.AssetParameters, GetParameters(), GetMetaDataset(), DataConnector,
                    Window.GetWindow(this));
                if (newParams != null)
                {
                    myIssueAttachment.AssetParameters = newParams;
                    PopulateIssueAttachmentParameterText();
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Same flow as EditCatalogResult, but it uses the picker's task and the server task
        /// parameter list.
        /// </summary>
        private void EditServerTaskResult()
        {
            var serverTask = serverTaskPicker.GetTask();
            if (serverTask != null)
            {
                var newParams = MorphServerTaskParametersDialog.ShowDialog(
                    serverTask,
                    myIssueAttachment.ServerTaskParameters,
                    DataConnector, GetMetaDataset(),
                    Window.GetWindow(this));
                if (newParams != null)
                {
                    myIssueAttachment.ServerTaskParameters = newParams;
                    PopulateIssueAttachmentParameterText();
                    OnChanged(EventArgs.Empty);
                }
            }
        }



        /// <summary>
        /// Shows the parameter count for the two parameterised types through a format string, for
        /// example three asset parameters format the number 3. A null or empty list, a null
        /// attachment or any other type clears the text.
        /// </summary>
        private void PopulateIssueAttachmentParameterText()
        {
            if (myIssueAttachment?.Type == IssueAttachmentType.CatalogReference)
            {
                summaryText.Text = !CollectionUtil.IsListNullOrEmpty(myIssueAttachment.AssetParameters)
                    ? string.Format(Strings.Wizard_Message_Text_AttachmentParameters_Format,
                        myIssueAttachment.AssetParameters.Count)
                    : string.Empty;
            }
            else if (myIssueAttachment?.Type == IssueAttachmentType.ServerTaskOutput)
            {
                summaryText.Text =
                    !CollectionUtil.IsListNullOrEmpty(myIssueAttachment.ServerTaskParameters)
                        ? string.Format(Strings.Wizard_Message_Text_AttachmentParameters_Format,
                            myIssueAttachment.ServerTaskParameters.Count)
                        : string.Empty;
            }
            else
            {
                summaryText.Text = string.Empty;
            }
        }

        /// <summary>
        /// previewImage is shown for any non-null attachment. pickerGrid is shown for both picker
        /// types, and with no attachment every editor is hidden.
        /// </summary>
        private void SetControlVisibiltity()
        {
            WpfUtil.SetVisibility(
                myIssueAttachment?.Type == IssueAttachmentType.ServerTaskOutput &&
                textBox.HasMessage(), textBox);

            if (myIssueAttachment != null)
            {
                WpfUtil.SetVisibility(true, previewImage);
                WpfUtil.SetVisibility(myIssueAttachment.Type == IssueAttachmentType.ServerFile, filePathEditor);
                WpfUtil.SetVisibility(myIssueAttachment.Type == IssueAttachmentType.ServerFolder, folderPathEditor);
                WpfUtil.SetVisibility(myIssueAttachment.Type == IssueAttachmentType.HttpUrl, urlEditor);
                WpfUtil.SetVisibility(myIssueAttachment.Type == IssueAttachmentType.CatalogReference,
                    assetPicker);
                WpfUtil.SetVisibility(myIssueAttachment.Type == IssueAttachmentType.ServerTaskOutput,
                    serverTaskPicker);
                WpfUtil.SetVisibility(
                    HelperUtil.IsOneOf(myIssueAttachment.Type, IssueAttachmentType.CatalogReference,
                        IssueAttachmentType.ServerTaskOutput), pickerGrid);

            }

            else
            {
                WpfUtil.SetVisibility(false, previewImage, filePathEditor, folderPathEditor, urlEditor, assetPicker,
                    serverTaskPicker, pickerGrid);
            }
        }


        /// <summary>
        /// Validates only the editor for the current type and returns its result, passing the
        /// callback through to it. It returns false when there is no attachment and true for a type
        /// none of the branches handle. The server task picker is validated through ValidateInput
        /// instead of SetValue.
        /// </summary>
        public bool TryRunAction(Action problemSelectedCallback)
        {
            if (myIssueAttachment == null)
            {
                return false;
            }

            if (myIssueAttachment.Type == IssueAttachmentType.ServerFile)
            {
                return filePathEditor.SetValue(Strings.SetValueMessage_ServerFile_File, problemSelectedCallback);
            }

            if (myIssueAttachment.Type == IssueAttachmentType.ServerFolder)
            {
                return folderPathEditor.SetValue(Strings.SetValueMessage_ServerFolder_Folder, problemSelectedCallback);
            }

            if (myIssueAttachment.Type == IssueAttachmentType.HttpUrl)
            {
                return urlEditor.SetValue(Strings.SetValueMessage_Url_Url, problemSelectedCallback);
            }

            if (myIssueAttachment.Type == IssueAttachmentType.CatalogReference)
            {
                return assetPicker.SetValue(Strings.SetValueMessage_Catalog_Asset, problemSelectedCallback);
            }

            if (myIssueAttachment.Type == IssueAttachmentType.ServerTaskOutput)
            {
                return serverTaskPicker.ValidateInput(null, problemSelectedCallback);
            }

            return true;
        }

        /// <summary>
        /// Cancels any task load in progress in the picker.
        /// </summary>
        public void ResetServerTask()
        {
            serverTaskPicker.CancelLoading();
        }


        /// <summary>
        /// The session is fetched inside a SessionScope that ends before the dialog opens, so only
        /// the acquisition runs in the scope. A null session, a failure or a cancelled dialog all
        /// yield an empty string, and failures are flattened and shown to the user. It differs from
        /// BrowseFolderAsync only in passing true instead of false as the fourth BrowseContext
        /// argument and the seventh dialog argument.
        /// </summary>
        private async Task<string> BrowseFileAsync(string myFolderPath)
        {
            try
            {
                BrowseContext browseContext = null;
                using (SessionScope.Begin())
                {
                    // CancellationToken.None means the session request cannot be cancelled from
                    // here.
                    var myPooledSession = await ServerSessionHub.GetInstance()
                        .GetOrOpenSessionAsync(DataConnector, CancellationToken.None);
                    if (myPooledSession == null)
                    {
                        return string.Empty;
                    }

                    browseContext = new BrowseContext(myPooledSession.Connector, myPooledSession.ApiClient,
                        myPooledSession.Session, true, null);
                }

                if (browseContext != null)
                {
                    return FileBrowserDialog.ShowDialog((FileBrowserBase)browseContext, myFolderPath, null, null, null,
                        false, true, false, string.Empty, Window.GetWindow(this));
                }
            }
            catch (Exception originalException)
            {
                var ex = HelperUtil.FlattenException(
                    originalException, null);
                DialogHelper.Show(Strings.GeneralError + ex.Message, Window.GetWindow(this));
            }

            return string.Empty;
        }

        /// <summary>
        /// Folder counterpart of BrowseFileAsync. The false flags at the BrowseContext and dialog
        /// calls are its only difference.
        /// </summary>
        private async Task<string> BrowseFolderAsync(string myFolderPath)
        {
            try
            {
                BrowseContext browseContext = null;
                using (SessionScope.Begin())
                {
                    var myPooledSession = await ServerSessionHub.GetInstance()
                        .GetOrOpenSessionAsync(DataConnector, CancellationToken.None);
                    if (myPooledSession == null)
                    {
                        return string.Empty;
                    }

                    browseContext = new BrowseContext(myPooledSession.Connector, myPooledSession.ApiClient,
                        myPooledSession.Session, false, null);
                }

                if (browseContext != null)
                {
                    return FileBrowserDialog.ShowDialog((FileBrowserBase)browseContext, myFolderPath, null, null, null,
                        false, false, false, string.Empty, Window.GetWindow(this));
                }
            }
            catch (Exception originalException)
            {
                var ex = HelperUtil.FlattenException(
                    originalException, null);
                DialogHelper.Show(Strings.GeneralError + ex.Message, Window.GetWindow(this));
            }

            return string.Empty;
        }

        /// <summary>
        /// Clears the image when no attachment is set, because GetAttachmentIcon reads
        /// attachment.Type directly.
        /// </summary>
        private void UpdateAttachmentIcon()
        {
            if (myIssueAttachment != null)
            {
                previewImage.Source = GetAttachmentIcon(myIssueAttachment);
            }
            else
            {
                previewImage.Source = null;
            }
        }

        public MetaDataset GetMetaDataset()
        {
            return myMetaDataset;
        }

        /// <summary>
        /// The value is stored for the parameter dialogs, but it is forwarded only to the editor
        /// matching the current attachment type. Editors for other types keep whatever they had, so
        /// this must run after ApplyAttachment and again if the type changes.
        /// </summary>
        public void SetMetaDataset(MetaDataset value)
        {
            myMetaDataset = value;

            if (myIssueAttachment.Type == IssueAttachmentType.ServerFile)
            {
                filePathEditor.SetMetaDataset(value); 
            }
            else if (myIssueAttachment.Type == IssueAttachmentType.ServerFolder)
            {
                folderPathEditor.SetMetaDataset(value);
            }
            else if (myIssueAttachment.Type == IssueAttachmentType.HttpUrl)
            {
                urlEditor.SetMetaDataset(value);
            }
            else if (myIssueAttachment.Type == IssueAttachmentType.CatalogReference)
            {
                assetPicker.SetMetaDataset(value);
            }
            else if (myIssueAttachment.Type == IssueAttachmentType.ServerTaskOutput)
            {
                serverTaskPicker.SetMetaDataset(value);
            }
        }

        public MorphServerDataConnector DataConnector
        {
            get { return myDataConnector;  }
            // File and folder editors learn only whether a connector exists. The server task
            // picker receives the connector itself, and the result of AcquireSessionAsync is not
            // awaited here.
            set
            {
                myDataConnector = value;
                filePathEditor.SetDataConnectorAvailable(myDataConnector != null);
                folderPathEditor.SetDataConnectorAvailable(myDataConnector!=null);
                serverTaskPicker.AcquireSessionAsync(myDataConnector);
            }
        }

        private static void OnIssueAttachmentPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // WPF gives a static callback only the owning object, so it is cast back to reach the
            // instance method.
            var me = (AttachmentItemControl)d;
            me.ApplyAttachment((IssueAttachmentDefinition)e.NewValue);
        }


        public IssueAttachmentDefinition IssueAttachment
        {
            get { return (IssueAttachmentDefinition)GetValue(IssueAttachmentProperty); }
            set { SetValue(IssueAttachmentProperty, value); }
        }

        /// <summary>
        /// Loads only the field matching the type into its editor. Other editors keep earlier
        /// values but end up hidden. Called directly, it does not update the IssueAttachment
        /// property. A null value clears the icon and summary and hides every editor.
        /// </summary>
        public void ApplyAttachment(IssueAttachmentDefinition value)
        {
            myIssueAttachment = value;

            if (myIssueAttachment != null)
            {
                if (myIssueAttachment.Type == IssueAttachmentType.ServerFile)
                {
                    filePathEditor.TypifiedText = myIssueAttachment.ServerFilePath;
                }
                else if (myIssueAttachment.Type == IssueAttachmentType.ServerFolder)
                {
                    folderPathEditor.TypifiedText = myIssueAttachment.ServerFolderPath;
                }
                else if (myIssueAttachment.Type == IssueAttachmentType.HttpUrl)
                {
                    urlEditor.TypifiedText = myIssueAttachment.Url;
                }
                else if (myIssueAttachment.Type == IssueAttachmentType.CatalogReference)
                {
                    assetPicker.Asset = myIssueAttachment.Asset;
                }
                else if (myIssueAttachment.Type == IssueAttachmentType.ServerTaskOutput)
                {
                    serverTaskPicker.SetTask(myIssueAttachment.ServerTask);
                }
            }

            UpdateAttachmentIcon();

            PopulateIssueAttachmentParameterText();

            SetControlVisibiltity();
        }


        /// <summary>
        /// Catalog references that are catalog results with a result type are tested in order:
        /// dataset, URL, workflow, file, remote folder, and the first match wins. For example, a
        /// result type that is both a URL and a file gets the web image. Any other catalog
        /// reference falls back to the table image, and unknown attachment types return null.
        /// </summary>
        public static ImageSource GetAttachmentIcon(IssueAttachmentDefinition attachment)
        {
            switch (attachment.Type)
            {
                case IssueAttachmentType.ServerFile:
                    return ImageResources.GetImageSource(Constants.FILE_IMAGE_LINK);
                case IssueAttachmentType.ServerFolder:
                    return ImageResources.GetImageSource(Constants.FOLDER_IMAGE);
                case IssueAttachmentType.HttpUrl:
                    return ImageResources.GetImageSource(Constants.WWW_IMAGE);
                case IssueAttachmentType.CatalogReference:
                    {
                        if (attachment.Asset.Type == CatalogAssetDefinitionType.CatalogResult)
                        {
                            if (attachment.Asset.ResultType.HasValue)
                            {
                                if (Morph.CSContracts.Catalog.Results .CatalogResultBase.IsDataset(attachment.Asset.ResultType.Value))
                                {
                                    return ImageResources.GetImageSource(Constants.TABLE_IMAGE_LINK);
                                }
                                else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsUrl(attachment.Asset.ResultType.Value))
                                {
                                    return ImageResources.GetImageSource(Constants.WWW_IMAGE);
                                }
                                else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(attachment.Asset.ResultType.Value))
                                {
                                    return ImageResources.GetImageSource(Constants.CLOUD_IMAGE_LINK);
                                }
                                else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsFile(attachment.Asset.ResultType.Value))
                                {
                                    return ImageResources.GetImageSource(Constants.FILE_IMAGE_LINK);
                                }
                                else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsRemoteFolder(attachment.Asset.ResultType.Value))
                                {
                                    return ImageResources.GetImageSource(Constants.FOLDER_IMAGE);
                                }
                            }
                        }

                        return ImageResources.GetImageSource(Constants.TABLE_IMAGE_LINK);
                    }
                case IssueAttachmentType.ServerTaskOutput:
                    return ImageResources.GetImageSource(Constants.CLOUD_IMAGE_LINK);
                default:
                    return null;
            }
        }
    }
}

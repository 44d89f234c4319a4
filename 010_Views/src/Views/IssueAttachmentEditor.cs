/*
 * Edits one issue attachment, which can be a server file, a server folder, a web link, a catalog
 * asset or a server task, by showing only the sub-editor that matches the attachment's Type. An
 * attachment enters through the IssueAttachment dependency property, whose change callback calls
 * LoadIssueAttachment; that method copies the type-specific value into its editor and refreshes
 * the icon, the parameter summary and which controls are visible. Edits flow back through the
 * sub-editors' change handlers and the parameter dialogs, which write into the same attachment
 * object that was passed in and raise Changed. The project, parameter collection and metadata
 * dataset are held as plain fields, set by their setters and passed on to dialogs and sub-editors.
 */
namespace Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.MorphServer;
    using Morph.FileBrowser;
    using Morph.Wpf.Common.Utils;

    /// <summary>
    /// Lets the user define an issue attachment.
    /// </summary>
    internal sealed partial class IssueAttachmentEditor : System.Windows.Controls.UserControl
    {
        #region Members

        /// <summary>
        /// The asset parameters.
        /// </summary>
        private Morph.CSContracts.Parameters.ParameterCollection parameterCollection;

        /// <summary>
        /// The project.
        /// </summary>
        private Morph.CSContracts.Project project;

        /// <summary>
        /// The definition.
        /// </summary>
        private Morph.CSContracts.MetaDataset metaDataset;

        /// <summary>
        /// The issue attachment definition related to the subsequent setting of the IssueAttachment
        /// dependency property.
        /// </summary>
        private Morph.CSContracts.Actions.IssueAttachmentDefinition attachment;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IssueAttachmentEditor"/> class.
        /// </summary>
        public IssueAttachmentEditor()
        {
            // required for the xaml initialization
            InitializeComponent();

            // The three path and link editors each take a single value, so their list option is
            // hidden.
            this.ServerFileEditor.HideListOption();

            // The picker delegate is awaited by the editor; it gets the current text as the
            // initial path and receives a selected path, or an empty string when nothing was
            // picked.
            this.ServerFileEditor.ShowAsyncInputPicker(Morph.Global.GetImageSource("folder_remote_16xLG.png"), "Select remote server file path…", this.PickServerFileAsync);

            this.ServerFolderEditor.HideListOption();

            this.ServerFolderEditor.ShowAsyncInputPicker(Morph.Global.GetImageSource("folder_remote_16xLG.png"), "Select remote server folder path…", this.PickServerFolderAsync);

            this.UrlEditor.HideListOption();

            this.UrlEditor.SetInputText("https://0.0.0.0");
        }

        #endregion

        #region Fields

        /// <summary>
        /// The dependency property to set the IssueAttachment definition.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IssueAttachmentProperty = System.Windows.DependencyProperty.Register("IssueAttachment", typeof(Morph.CSContracts.Actions.IssueAttachmentDefinition), typeof(IssueAttachmentEditor), new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIssueAttachmentChanged));

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the asset parameters.
        /// </summary>
        public Morph.CSContracts.Parameters.ParameterCollection GetParameterCollection()
        {
            // Returns whatever SetParameterCollection last stored, or null if it was never called;
            // EditAssetParameters passes this value on to the asset parameter dialog.
            return this.parameterCollection;
        }

        /// <summary>
        /// Sets the asset parameters.
        /// </summary>
        public void SetParameterCollection(Morph.CSContracts.Parameters.ParameterCollection pValue)
        {
            this.parameterCollection = pValue;
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        public Morph.CSContracts.Project GetProject()
        {
            return this.project;
        }

        /// <summary>
        /// Sets the project.
        /// </summary>
        public void SetProject(Morph.CSContracts.Project pValue)
        {
            this.project = pValue;
        }

        /// <summary>
        /// Only the catalog asset and server task types have parameters; any other type does
        /// nothing here. It reads the attachment's Type, so an attachment must be loaded first.
        /// </summary>
        private void ParametersButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerTask)
            {
                this.EditServerTaskParameters();
                return;
            }

            if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.CatalogAsset)
            {
                this.EditAssetParameters();
            }
        }

        /// <summary>
        /// With no asset chosen in the asset editor there is nothing to parameterize, so the dialog
        /// is not opened.
        /// </summary>
        private void EditAssetParameters()
        {
            if (this.AssetEditor.Asset == null)
            {
                return;
            }

            // The dialog receives the current parameters, the collection from
            // SetParameterCollection and the dataset from SetMetaDataset, and is owned by the
            // window that hosts this control.
            var newParams = Morph.Actions.CatalogAssetParametersDialog.ShowDialog(this.AssetEditor.Asset, this.attachment.AssetParameters, this.GetParameterCollection(), this.GetMetaDataset(), System.Windows.Window.GetWindow(this));
            // A null result leaves the attachment untouched and raises no Changed event; otherwise
            // the new list replaces the old one, the summary text is refreshed, and listeners are
            // told.
            if (newParams != null)
            {
                this.attachment.AssetParameters = newParams;
                this.UpdateParametersText();

                this.RaiseChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Works like EditAssetParameters but uses the task chosen in the task editor and the
        /// server task dialog, which takes no parameter collection.
        /// </summary>
        private void EditServerTaskParameters()
        {
            if (this.TaskEditor.GetTask() == null)
            {
                return;
            }

            var newParams = Morph.Actions.MorphServerTaskParametersDialog.ShowDialog(this.TaskEditor.GetTask(), this.attachment.ServerTaskParameters, this.GetMetaDataset(), System.Windows.Window.GetWindow(this));
            if (newParams != null)
            {
                this.attachment.ServerTaskParameters = newParams;
                this.UpdateParametersText();

                this.RaiseChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adjusts the textblock text.
        /// </summary>
        private void UpdateParametersText()
        {
            // Example: an asset attachment with 3 parameters shows "3 items"; a null or empty list
            // shows an empty string. Any type other than catalog asset or server task, or no
            // attachment, also clears the text.
            if (this.attachment?.Type == Morph.CSContracts.IssueAttachmentType.CatalogAsset)
            {
                this.ParametersText.Text = Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.attachment.AssetParameters) ? string.Empty : $"{this.attachment.AssetParameters.Count} items";
                return;
            }

            if (this.attachment?.Type == Morph.CSContracts.IssueAttachmentType.ServerTask)
            {
                this.ParametersText.Text = Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.attachment.ServerTaskParameters) ? string.Empty : $"{this.attachment.ServerTaskParameters.Count} items";
                return;
            }

            this.ParametersText.Text = string.Empty;
        }

        private void UpdateVisibility()
        {
            // The message tile appears only for a server task attachment that currently has
            // message text; the message handlers below call this again whenever that text changes.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.attachment?.Type == Morph.CSContracts.IssueAttachmentType.ServerTask && this.MessageTile.HasText(), this.MessageTile);

            if (this.attachment != null)
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, this.TypeImage);
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerFile, this.ServerFileEditor);
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerFolder, this.ServerFolderEditor);
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.attachment.Type == Morph.CSContracts.IssueAttachmentType.WebLink, this.UrlEditor);
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.attachment.Type == Morph.CSContracts.IssueAttachmentType.CatalogAsset, this.AssetEditor);
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerTask, this.TaskEditor);
                // The parameter row is shown for the same two types that ParametersButton_Click
                // handles.
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(Morph.CSContracts.Util.HelperUtil.IsOneOf(this.attachment.Type, Morph.CSContracts.IssueAttachmentType.CatalogAsset, Morph.CSContracts.IssueAttachmentType.ServerTask), this.ParametersGrid);
            }
            else
            {
                // With no attachment, every type-specific control and the type icon are hidden.
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this.TypeImage, this.ServerFileEditor, this.ServerFolderEditor, this.UrlEditor, this.AssetEditor, this.TaskEditor, this.ParametersGrid);
            }
        }

        public void ExecuteServerTask()
        {
            // Delegates to the task editor's CancelLoading and does nothing else.
            this.TaskEditor.CancelLoading();
        }

        /// <summary>
        /// Sets an image as indicator for which type is provided.
        /// </summary>
        private void UpdateTypeImage()
        {
            if (this.attachment != null)
            {
                // The icon comes from GetAttachmentImage, so it follows the attachment's Type and,
                // for catalog assets, the asset's result type.
                this.TypeImage.Source = IssueAttachmentEditor.GetAttachmentImage(this.attachment);
            }
            else
            {
                this.TypeImage.Source = null;
            }
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        public Morph.CSContracts.MetaDataset GetMetaDataset()
        {
            return this.metaDataset;
        }

        /// <summary>
        /// Sets the metadata definition.
        /// </summary>
        public void SetMetaDataset(Morph.CSContracts.MetaDataset dataset)
        {
            // The dataset is stored first so later parameter dialogs get it even though only one
            // sub-editor is updated below.
            this.metaDataset = dataset;

            // Only the editor that matches the current Type receives the dataset; the other
            // editors are not updated. It reads the attachment's Type, so an attachment must be
            // loaded before this is called.
            if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerFile)
            {
                this.ServerFileEditor.LoadColumnNames(dataset);

                return;
            }

            if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerFolder)
            {
                this.ServerFolderEditor.LoadColumnNames(dataset);

                return;
            }

            if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.WebLink)
            {
                this.UrlEditor.LoadColumnNames(dataset);

                return;
            }

            if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.CatalogAsset)
            {
                this.AssetEditor.LoadKnownColumns(dataset);

                return;
            }

            if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerTask)
            {
                this.TaskEditor.SetDataset(dataset);

                return;
            }
        }

        /// <summary>
        /// Runs when WPF sees a new value for IssueAttachment; assigning the same instance again
        /// does not trigger a reload.
        /// </summary>
        private static void OnIssueAttachmentChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var userControl = (IssueAttachmentEditor)sender;

            // A null new value is passed through, which makes LoadIssueAttachment hide the
            // type-specific controls.
            userControl.LoadIssueAttachment((Morph.CSContracts.Actions.IssueAttachmentDefinition)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the issue attachment definition.
        /// </summary>
        public Morph.CSContracts.Actions.IssueAttachmentDefinition IssueAttachment
        {
            get
            {
                return (Morph.CSContracts.Actions.IssueAttachmentDefinition)
                    this.GetValue(IssueAttachmentEditor.IssueAttachmentProperty);
            }

            set
            {
                this.SetValue(IssueAttachmentEditor.IssueAttachmentProperty, value);
            }
        }

        /// <summary>
        /// Sets the issue attachment definition.
        /// </summary>
        public void LoadIssueAttachment(Morph.CSContracts.Actions.IssueAttachmentDefinition attachment)
        {
            // The attachment is kept by reference, so later edits in the handlers below change the
            // same object the caller bound.
            this.attachment = attachment;

            if (this.attachment != null)
            {
                // Only the value that belongs to the attachment's Type is pushed into its editor;
                // the other editors keep whatever they held before.
                if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerFile)
                {
                    this.ServerFileEditor.TypifiedText = this.attachment.ServerFilePath;
                }
                else
                if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerFolder)
                {
                    this.ServerFolderEditor.TypifiedText = this.attachment.ServerFolderPath;
                }
                else
                if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.WebLink)
                {
                    this.UrlEditor.TypifiedText = this.attachment.Url;
                }
                else if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.CatalogAsset)
                {
                    this.AssetEditor.Asset = this.attachment.Asset;
                }
                else if (this.attachment.Type == Morph.CSContracts.IssueAttachmentType.ServerTask)
                {
                    this.TaskEditor.SetTask(this.attachment.ServerTask);
                }
            }

            // These three refreshes all read the field assigned above, so they must run after it;
            // they also run when the attachment is null, which clears the icon and text and hides
            // the controls.
            this.UpdateTypeImage();

            this.UpdateParametersText();

            this.UpdateVisibility();
        }

        /// <summary>
        /// Occurs when the attachment has been changed.
        /// </summary>
        public event System.EventHandler Changed;

        /// <summary>
        /// Raises the Changed event.
        /// </summary>
        protected void RaiseChanged(System.EventArgs e)
        {
            // The null-conditional call lets the event be raised with no subscribers.
            this.Changed?.Invoke(this, e);
        }


        /// <summary>
        /// The image is chosen only from the definition, so this method is static and can be used
        /// outside this control; an unknown Type returns null.
        /// </summary>
        public static System.Windows.Media.ImageSource GetAttachmentImage(Morph.CSContracts.Actions.IssueAttachmentDefinition attachment)
        {
            switch (attachment.Type)
            {
                case Morph.CSContracts.IssueAttachmentType.ServerFile:
                    return ImageLoader.GetImage("document.png");

                case Morph.CSContracts.IssueAttachmentType.ServerFolder:
                    return ImageLoader.GetImage("folder_16xLG.png");

                case Morph.CSContracts.IssueAttachmentType.WebLink:
                    return ImageLoader.GetImage("Web_16xLG.png");

                case Morph.CSContracts.IssueAttachmentType.CatalogAsset:
                {
                    // Catalog assets are checked in order: a non-result asset or a result without
                    // a result type shows the dataset icon; otherwise the first matching test
                    // among dataset, URL, workflow, file and remote folder decides. Example: a
                    // result asset whose result type is a URL gets the web icon.
                    if (attachment.Asset.Type != Morph.CSContracts.CatalogAssetDefinitionType.Result)
                    {
                        return ImageLoader.GetImage("dataset_16xLG.png");
                    }

                    if (attachment.Asset.ResultType == null)
                    {
                        return ImageLoader.GetImage("dataset_16xLG.png");
                    }

                    if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsDataset(attachment.Asset.ResultType.Value))
                    {
                        return ImageLoader.GetImage("dataset_16xLG.png");
                    }

                    if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsUrl(attachment.Asset.ResultType.Value))
                    {
                        return ImageLoader.GetImage("Web_16xLG.png");
                    }

                    if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(attachment.Asset.ResultType.Value))
                    {
                        return ImageLoader.GetImage("MorphWorkflowOption_16xLG.png");
                    }

                    if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsFile(attachment.Asset.ResultType.Value))
                    {
                        return ImageLoader.GetImage("document.png");
                    }

                    if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsRemoteFolder(attachment.Asset.ResultType.Value))
                    {
                        return ImageLoader.GetImage("folder_16xLG.png");
                    }

                    // A result type that matches none of the tests falls back to the dataset icon.
                    return ImageLoader.GetImage("dataset_16xLG.png");
                }

                case Morph.CSContracts.IssueAttachmentType.ServerTask:
                {
                    return ImageLoader.GetImage("MorphWorkflowOption_16xLG.png");
                }

                default:
                    return null;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Copies the edited path into the attachment before raising Changed, so listeners see the
        /// new value.
        /// </summary>
        private void OnServerFilePathChanged(object sender, System.EventArgs e)
        {
            if (this.attachment != null)
            {
                this.attachment.ServerFilePath = this.ServerFileEditor.TypifiedText;
            }

            this.RaiseChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Raises Changed without copying the folder editor's value into the attachment.
        /// </summary>
        private void OnServerFolderPathChanged(object sender, System.EventArgs e)
        {

            this.RaiseChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Raises Changed without copying the URL editor's value into the attachment.
        /// </summary>
        private void OnUrlChanged(object sender, System.EventArgs e)
        {

            this.RaiseChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Writes the chosen asset into the attachment and refreshes the icon, since for catalog
        /// assets the icon depends on the asset's result type.
        /// </summary>
        private void OnAssetChanged(object sender, System.EventArgs e)
        {
            if (this.attachment != null)
            {
                this.attachment.Asset = this.AssetEditor.Asset;
            }

            this.UpdateTypeImage();

            this.RaiseChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Refreshes only the icon, because once the asset is loaded its result type can pick a
        /// different image; no Changed event is raised.
        /// </summary>
        private void OnAssetLoaded(object sender, System.EventArgs e)
        {

            this.UpdateTypeImage();
        }

        private void OnServerTaskChanged(object sender, System.EventArgs e)
        {

            this.RaiseChanged(System.EventArgs.Empty);
        }

        private void OnParametersChanged(object sender, System.EventArgs e)
        {

            this.RaiseChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// The tile text is set before UpdateVisibility, which shows the tile only when it has
        /// text.
        /// </summary>
        private void OnMessageReceived(object sender, Morph.CSContracts.StringEventArgs e)
        {
            this.MessageTile.Text = e.Value;
            this.UpdateVisibility();
        }

        private void OnMessageCleared(object sender, System.EventArgs e)
        {
            this.MessageTile.Text = string.Empty;
            this.UpdateVisibility();
        }

        /// <summary>
        /// Gets a server connection inside an API scope, building the browser there; the dialog is
        /// shown after the scope has ended. Returns an empty string when no connection is available
        /// or when an exception occurs, after the exception has been shown to the user.
        /// </summary>
        private async System.Threading.Tasks.Task<string> PickServerFileAsync(string initialPath)
        {
            try
            {
                ServerFileBrowser fileBrowser = null;
                using (ApiScope.Begin())
                {
                    // No cancellation is possible for the connection request.
                    var token = System.Threading.CancellationToken.None;
                    Morph.DataDrivers.MorphServer.IServerConnection serverConnection = await ServerConnector.GetConnectionAsync(token);
                    if (serverConnection == null)
                    {
                        return string.Empty;
                    }

                    // The file picker differs from the folder picker only in the true flag passed
                    // here and the true flag in the seventh dialog argument below.
                    fileBrowser = new ServerFileBrowser(serverConnection, true, null);
                }

                return FileBrowserDialog.ShowDialog(fileBrowser, initialPath, null, null, null, false, true, false, string.Empty, System.Windows.Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                ExceptionDialog.ShowException(ex, System.Windows.Window.GetWindow(this));
            }

            return string.Empty;
        }

        private async System.Threading.Tasks.Task<string> PickServerFolderAsync(string initialPath)
        {
            try
            {
                ServerFileBrowser fileBrowser = null;
                using (ApiScope.Begin())
                {
                    var token = System.Threading.CancellationToken.None;
                    Morph.DataDrivers.MorphServer.IServerConnection serverConnection = await ServerConnector.GetConnectionAsync(token);
                    if (serverConnection == null)
                    {
                        return string.Empty;
                    }

                    // Passes false where the file picker passes true, both here and in the seventh
                    // dialog argument.
                    fileBrowser = new ServerFileBrowser(serverConnection, false, null);
                }

                return FileBrowserDialog.ShowDialog(fileBrowser, initialPath, null, null, null, false, false, false, string.Empty, System.Windows.Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                // Errors from connecting or browsing are shown in a dialog instead of being thrown
                // to the editor that awaited this picker.
                ExceptionDialog.ShowException(ex, System.Windows.Window.GetWindow(this));
            }

            return string.Empty;
        }

        #endregion
    }
}

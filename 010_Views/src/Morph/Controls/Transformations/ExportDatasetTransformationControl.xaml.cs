/*
 * Edits an export-dataset transformation in one of two modes: writing to a file, or writing to a
 * path on a server reached through a server data connector. ShowPropertiesOverride copies the
 * transformation's values into the controls. GetPropertyChangesOverride compares the controls
 * against the transformation to list differences, and Apply writes back only the fields of the
 * selected mode. Mode switches, connector selection and connector errors all end in
 * SetVisibilityOfControls, which shows the controls of the active mode and refreshes the diagram.
 * Connect keeps one connection helper and a server file browser in step: the browser exists and
 * the server path box is enabled only while connected, and Dispose disconnects.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    ///   Interaction logic for ExportDatasetTransformationControl.xaml
    /// </summary>
    internal partial class ExportDatasetTransformationControl
    {
        public ExportDatasetTransformationControl()
        {
            InitializeComponent();

            // The open button of the file-name control is set up on Loaded rather than in the
            // constructor, and gets the project from GetProject() there.
            Loaded += control_Loaded;

            ctlServerFilePath.SelectParameterLabel();
            // The adornment button passes the current path to ShowFileBrowserDialog, which returns
            // an empty string unless Connect has produced a file browser.
            ctlServerFilePath.SetAdornment(AppServices.GetImage("Dataset.mdf"), "Select Directory", ShowFileBrowserDialog);

            // The two selectors load different enums, with rename offered only for the local file.
            // The properties below cast SelectedIndex straight to these enums, so item positions
            // must line up with the enum values.
            rsFileExistsAction.LoadEnumItems<FileExistsActionWithRename>();
            rsServerFileExistsAction.LoadEnumItems<FileExistsAction>();
        }

        private void control_Loaded(object sender, EventArgs e)
        {
            ctlFileName.ShowOpenButton("Select DataWorkspace File", GetProject(), null);
        }

        /// <summary>
        ///   Gets the casted Transformation.
        /// </summary>
        /// <value>The casted Transformation.</value>
        /// <remarks>
        ///   This code never needs modifying.
        ///   Properties can cast in the Get.
        /// </remarks>
        public ExportDatasetTransformation CastedTransformation => (ExportDatasetTransformation)GetAction();

        /// <summary>
        ///   Shows the properties from the Transformation defintion.
        /// </summary>
        /// <remarks>
        ///   Show all properties. Add any current defaults.
        /// </remarks>
        public override void ShowPropertiesOverride()
        {
            // Cloned values go into the controls so that GetPropertyChangesOverride has the
            // transformation's own values to compare the edited ones against.
            FileName = CastedTransformation.FileName.Clone();
            FileExistsAction = CastedTransformation.FileExistsAction;

            var dataConnectorDefinition = CastedTransformation.DataConnectorDefinition.Clone();
            // The connector definition must be a MorphServerDataConnector before it is loaded into
            // the connector control.
            ArgumentGuard.EnsureIsType<MorphServerDataConnector>(dataConnectorDefinition, false);
            ctlDataConnector.LoadFromDataConnectorDefinition("Export Dataset", GetProject(), dataConnectorDefinition);

            ServerFilePath = CastedTransformation.ServerFilePath.Clone();
            ServerFileExistsAction = CastedTransformation.ServerFileExistsAction;

            Mode = CastedTransformation.Mode;

            // Mode is set before this call, so the visibility follows the saved mode.
            SetVisibilityOfControls();
        }

        /// <summary>
        ///   Sets the initial focus.
        /// </summary>
        /// <remarks>
        ///   Code to set the focus needs to be here, as it can be called
        ///   after the form is completely built, and all events have fired.
        /// </remarks>
        public override void SetInitialFocus()
        {
            if(Mode == DatasetImportExportMode.ToFile)
            {
                ctlFileName.Focus();
            }
            else
            {
                ctlDataConnector.SetInitialFocus();
            }
        }

        /// <summary>
        ///   Gets the changes that were made to the Transformation Action properties.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // A mode change is always recorded. After that, only the fields of the active mode are
            // compared, so edits left in the hidden mode's controls are never reported.
            if(Mode != CastedTransformation.Mode)
            {
                propertyChanges.Add("Mode", CastedTransformation.Mode, Mode);
            }

            if(Mode == DatasetImportExportMode.ToFile)
            {
                if(!FileName.Equals(CastedTransformation.FileName))
                {
                    propertyChanges.Add("File Name", CastedTransformation.FileName, FileName);
                }

                if(FileExistsAction != CastedTransformation.FileExistsAction)
                {
                    propertyChanges.Add("If File Exists", CastedTransformation.FileExistsAction, FileExistsAction);
                }
            }
            else
            {
                // DataConnectorDefinition reads a fresh definition from the connector control on
                // each access.
                if(!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
                {
                    propertyChanges.Add("Morph Server Connection", CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
                }

                if(!ServerFilePath.Equals(CastedTransformation.ServerFilePath))
                {
                    propertyChanges.Add("Server File Path", CastedTransformation.ServerFilePath, ServerFilePath);
                }

                if(ServerFileExistsAction != CastedTransformation.ServerFileExistsAction)
                {
                    propertyChanges.Add("On Server If File Exists", CastedTransformation.ServerFileExistsAction, ServerFileExistsAction);
                }
            }
        }

        /// <summary>
        ///   Applies the changes to the Transformation, and makes sure it is
        ///   consistent.
        /// </summary>
        public override void Apply()
        {
            // Only the active mode's fields are written, so the other mode's saved values stay on
            // the transformation unchanged.
            CastedTransformation.Mode = Mode;

            if(Mode == DatasetImportExportMode.ToFile)
            {
                CastedTransformation.FileName = FileName;
                CastedTransformation.FileExistsAction = FileExistsAction;
            }
            else
            {
                CastedTransformation.DataConnectorDefinition = DataConnectorDefinition;
                CastedTransformation.ServerFilePath = ServerFilePath;
                CastedTransformation.ServerFileExistsAction = ServerFileExistsAction;
            }
        }

        /// <summary>
        ///   Validates this instance.
        /// </summary>
        public override bool Validate()
        {
            // Only the active mode's controls are checked, and checking stops at the first control
            // that fails.
            if(Mode == DatasetImportExportMode.ToFile)
            {
                if(!ctlFileName.Validate(null, null))
                {
                    return false;
                }
            }
            else
            {
                if(!ctlDataConnector.Validate(null))
                {
                    return false;
                }

                if(!ctlServerFilePath.Validate("Server File Path", null))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Relative paths apply only to the local file; server mode always passes this check.
        /// </summary>
        public override bool ValidateRelativePath()
        {
            if(Mode == DatasetImportExportMode.ToFile)
            {
                return ctlFileName.ValidateRelativePath();
            }

            return true;
        }

        /// <summary>
        /// Being async void, Dispose returns before the disconnect finishes. Disconnect catches its
        /// own exceptions and shows them in the message label.
        /// </summary>
        public override async void Dispose()
        {
            await Disconnect();
        }

        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(Mode == DatasetImportExportMode.ToFile, tbFileName, ctlFileName, tbFileExistsAction, rsFileExistsAction);
            WpfUtil.SetVisibility(Mode == DatasetImportExportMode.ToMorphServer, ctlDataConnector, tbServerFilePath, ctlServerFilePath, tbServerFileExistsAction, rsServerFileExistsAction);
            // The connector message label is visible only while it holds text, so clearing the
            // text hides it on the next call.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblConnectorMessage.Text), lblConnectorMessage);
            // The diagram is told to refresh after every visibility change, since the layout of
            // the control has changed.
            GetContext().DiagramShowing();
        }

        /// <summary>
        /// Without a connected file browser the dialog is not shown and an empty string comes back.
        /// </summary>
        private string ShowFileBrowserDialog(string path)
        {
            if(_fileBrowser != null)
            {
                string fileName = string.Empty;
                // A non-blank path is split into its directory, where the browser starts, and its
                // file name, which is passed to the browser.
                if(!string.IsNullOrWhiteSpace(path))
                {
                    fileName = FileSystemUtil.SafeGetFileName(path);
                    path = FileSystemUtil.SafeGetDirectoryPath(path);
                }

                return FileBrowserDialog.ShowFileBrowser(_fileBrowser,
                                                         path,
                                                         "Select Directory",
                                                         "Select",
                                                         "Create New",
                                                         true,
                                                         false,
                                                         false,
                                                         fileName,
                                                         null);
            }

            return string.Empty;
        }

        private async void tsMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetVisibilityOfControls();

            // This applies only when switching to server mode while the server path is of File
            // type.
            if(Mode == DatasetImportExportMode.ToMorphServer && ctlServerFilePath.TypifiedText.Type == TypifiedTextType.File)
            {
                // The default name is filled in only when the path value is null or empty. For a
                // table named Sales, it becomes Sales.dset if sanitizing leaves the name
                // unchanged.
                if(string.IsNullOrWhiteSpace(FileSystemUtil.SafeGetFileName(ctlServerFilePath.TypifiedText.Value)) &&
                   string.IsNullOrEmpty(ctlServerFilePath.TypifiedText.Value))
                {
                    ctlServerFilePath.SetText(
                        $"{ContractsUtil.SanitizeNameForFileSystem(CastedTransformation.Table.Name, ".dset")}.dset");
                }

                // The control connects only when not already connected and no error is showing, so
                // an earlier failure is not retried on every mode switch.
                if(!_connectionHelper.IsConnected() && string.IsNullOrEmpty(lblConnectorMessage.Text))
                {
                    await Connect();
                }
            }
        }

        /// <summary>
        /// Every change of connector selection reconnects with the newly selected definition.
        /// </summary>
        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            await Connect();
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            // Setting non-empty text here makes the following visibility update show the label.
            lblConnectorMessage.Text = $"Could not load shared data connectors: {e.Value}";
            SetVisibilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            GetContext().DiagramShowing();
        }

        #region Properties and Methods

        /// <summary>
        /// The selected index of tsMode is cast directly to the mode enum, so the order of its
        /// items must match the enum values.
        /// </summary>
        private DatasetImportExportMode Mode { get => (DatasetImportExportMode)tsMode.GetSelectedIndex(); set => tsMode.SetSelectedIndex((int)value); }

        private TypifiedPath FileName { get => ctlFileName.TypifiedPath; set => ctlFileName.TypifiedPath = value; }

        private FileExistsActionWithRename FileExistsAction { get => (FileExistsActionWithRename)rsFileExistsAction.SelectedIndex; set => rsFileExistsAction.SelectedIndex = (int)value; }

        /// <summary>
        /// This property is public and, unlike the others, has no setter; the definition is always
        /// read back from the connector control.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.GetDefinition();

        private TypifiedText ServerFilePath { get => ctlServerFilePath.TypifiedText; set => ctlServerFilePath.TypifiedText = value; }

        private FileExistsAction ServerFileExistsAction { get => (FileExistsAction)rsServerFileExistsAction.SelectedIndex; set => rsServerFileExistsAction.SelectedIndex = (int)value; }

        /// <summary>
        /// Connect works in two stages. If the definition cannot be read, the error is shown and it
        /// returns early, leaving the browser and path box as they were. Otherwise it connects;
        /// success clears the message and failure shows it.
        /// </summary>
        private async Task Connect()
        {
            MorphServerDataConnector MorphServerConnector = null;
            try
            {
                MorphServerConnector = ctlDataConnector.GetDefinition<MorphServerDataConnector>();
            }
            catch(Exception ex)
            {
                lblConnectorMessage.ShowError(ex, null);
                SetVisibilityOfControls();
                return;
            }

            try
            {
                await _connectionHelper.ConnectAsync(MorphServerConnector);
                lblConnectorMessage.Text = string.Empty;
            }
            catch(Exception ex)
            {
                lblConnectorMessage.ShowError(ex, null);
            }
            finally
            {
                // Whatever the outcome of the connect, the browser and the path box follow the
                // helper's connected state.
                if(_connectionHelper.IsConnected())
                {
                    // The browser uses the helper's server and credentials and is limited to .dset
                    // files.
                    _fileBrowser = new FileBrowser3(_connectionHelper.GetServer(), _connectionHelper.GetUsername(), _connectionHelper.GetPassword(), true, new[] { ".dset" });
                    ctlServerFilePath.SetTextBoxState(true);
                }
                else
                {
                    // A null browser makes ShowFileBrowserDialog return an empty string, and the
                    // path box is disabled.
                    _fileBrowser = null;
                    ctlServerFilePath.SetTextBoxState(false);
                }

                SetVisibilityOfControls();
            }
        }

        private async Task Disconnect()
        {
            try
            {
                await _connectionHelper.DisconnectAsync();
            }
            catch(Exception ex)
            {
                lblConnectorMessage.ShowError(ex, null);
            }
        }

        /// <summary>
        /// One helper serves each control instance and is shared by Connect, Disconnect and the
        /// mode handler's connected check.
        /// </summary>
        private readonly ConnectionHelper _connectionHelper = new ConnectionHelper();
        /// <summary>
        /// The browser is assigned only in Connect.
        /// </summary>
        private FileBrowser3 _fileBrowser;
        #endregion
    }
}

/*
 * Edits a SharePoint command action: the user picks a data connector, a document library and a
 * command type, and an editor for the chosen command is hosted in the grid. ShowPropertiesOverride
 * loads the action's values with the change handlers detached, then connects, lists the site's
 * libraries asynchronously and builds a file browser that is handed to the command editor.
 * Changing the connector or the library rebuilds the file browser, and changing the command type
 * swaps the command editor. GetPropertyChangesOverride, Validate and Apply read the controls back
 * and pass command-specific work to the command editor. A shared CancellationTokenSource lets a
 * newer library listing, or disposal, cancel an older one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SharePoint;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Controls to edit SharePointCommandTransformation actions
    /// </summary>
    internal partial class SharePointCommandTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// Set by Connect, and null when no SharePoint connector could be read; library listing and
        /// file browser creation both skip when it is null.
        /// </summary>
        private SharePointDataConnector _dataConnector;
        /// <summary>
        /// Owned here and bound to the current connector and library, so it is disposed before
        /// every replacement and on Dispose; the command editor gets it through SetFileBrowser.
        /// </summary>
        private FileBrowser2 _fileBrowser;
        /// <summary>
        /// Editor for the selected command type; null until LoadCommandControl first runs.
        /// </summary>
        private CommandEditorBase3 _commandControl;
        /// <summary>
        /// Replaced on every ShowLibraries call so that a pending listing can be cancelled.
        /// </summary>
        private CancellationTokenSource _cts;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SharePointCommandTransformationControl() : base()
        {
            InitializeComponent();
            ctlLibrary.SelectLiteralLabel();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the action being edited
        /// </summary>
        public SharePointCommandTransformation CastedAction => (SharePointCommandTransformation)GetAction();

        #endregion

        #region Public Methods - Overridden


        /// <summary>
        /// Shows the properties of the action being edited
        /// </summary>
        public override async void ShowPropertiesOverride()
        {
            // The connector definition of the action must be a SharePointDataConnector before
            // anything is loaded.
            ArgumentGuard.CheckType<SharePointDataConnector>(CastedAction.DataConnectorDefinition, false);
            // Handlers are detached while the action's values are loaded, so loading does not run
            // Connect, SetFileBrowser or OnChildChanged as if the user had made an edit.
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            ctlDataConnector.Initialize(nameof(ctlDataConnector), GetProject(), CastedAction.DataConnectorDefinition.Clone());
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
            cboCommandType.SelectionChanged -= cboCommandType_SelectionChanged;
            ctlLibrary.ValueChanged -= ctlLibrary_ValueOrTypeChanged;
            ctlLibrary.Modified -= ctlLibrary_ValueOrTypeChanged;
            Library = CastedAction.Library.Clone();
            ctlLibrary.ValueChanged += ctlLibrary_ValueOrTypeChanged;
            ctlLibrary.Modified += ctlLibrary_ValueOrTypeChanged;
            // The command editor is built again only when none exists or the combo's type differs
            // from the action's; cboCommandType.Initialize fires no handler here, so
            // LoadCommandControl is called explicitly.
            if (_commandControl == null || CommandType != CastedAction.CommandType)
            {
                cboCommandType.Initialize<SharePointCommandType>(CastedAction.CommandType);
                LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }
            cboCommandType.SelectionChanged += cboCommandType_SelectionChanged;
            // Connect discards the old file browser; a new one is built only after the library
            // listing finishes.
            Connect();
            GetContext().OnLayoutChanged();
            await ShowLibraries();
            // Returns only when the current token source is cancelled, as after Dispose; a listing
            // superseded by a newer ShowLibraries call sees the newer, uncancelled source and goes
            // on.
            if (_cts != null && _cts.IsCancellationRequested)
            {
                return;
            }
            SetFileBrowser();
        }


        /// <summary>
        /// Sets the focus in the control to the value that the user is most likely interested in editing
        /// </summary>
        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }


        /// <summary>
        /// Gets all property changes, comparing action properties with control properties,
        /// and adds these to 'propertyChanges'
        /// </summary>
        /// <param name="propertyChanges">Object that accumulates property changes</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each top-level value is compared with the action and recorded as old and new; the
            // command editor then adds its own changes.
            if (!DataConnectorDefinition.Equals(
                CastedAction.DataConnectorDefinition))
            {
                propertyChanges.Add(nameof(DataConnectorDefinition),
                    CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (!Library.Equals(CastedAction.Library))
            {
                propertyChanges.Add(nameof(Library),
                    CastedAction.Library, Library);
            }
            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.Add(nameof(CommandType),
                    CastedAction.CommandType, CommandType);
            }
            // The command editor may not exist yet, hence the null check.
            _commandControl?.GetPropertyChanges(propertyChanges);
        }


        /// <summary>
        /// Applies the property values of the control to the action being edited.
        /// </summary>
        public override void Apply()
        {
            // Expects ShowPropertiesOverride to have created the command editor; ApplyValues runs
            // before GetCommand so that the command carries the latest edits.
            CastedAction.DataConnectorDefinition = DataConnectorDefinition;
            CastedAction.Library = Library;
            CastedAction.CommandType = CommandType;
            _commandControl.ApplyValues();
            CastedAction.Command = _commandControl.GetCommand();
        }


        /// <summary>
        /// Validates the property values of the control.
        /// This method is invoked by Morph and expects that any invalid control is focused.
        /// </summary>
        /// <returns>True if all property values are OK</returns>
        public override bool Validate()
        {
            // Stops at the first failing check, in the order connector, library, command.
            if (!ctlDataConnector.Validate(null))
            {
                return false;
            }
            if (!ctlLibrary.Validate(nameof(Library), null))
            {
                return false;
            }
            if (!_commandControl.ValidateOK())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Override. Called upon disposing this control
        /// </summary>
        public override void Dispose()
        {
            // Cancelling first makes a pending listing end through OperationCanceledException, so
            // the caller returns before building a file browser after disposal.
            _cts?.Cancel();
            _fileBrowser?.Dispose();
            base.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true only if a SharePoint connector was read from the selector; any exception is
        /// shown in the message label and leaves _dataConnector null.
        /// </summary>
        private bool Connect()
        {
            try
            {
                lblConnectorMessage.Text = string.Empty;
                _dataConnector = ctlDataConnector.GetDataConnectorDefinition<SharePointDataConnector>();
                return _dataConnector != null;
            }
            catch (Exception ex)
            {
                lblConnectorMessage.ShowError(ex, null);
                _dataConnector = null;
                return false;
            }
            finally
            {
                // Runs on success and failure: the old file browser belongs to the previous
                // connector, so it is dropped and detached from the command editor.
                _fileBrowser?.Dispose();
                _fileBrowser = null;
                _commandControl?.SetFileBrowser(null);
                SetAvailabilityOfControls();
            }
        }


        /// <summary>
        /// Builds a file browser only when a connector exists and the library resolves, through the
        /// project parameters, to non-empty text; returns whether one was built.
        /// </summary>
        private bool SetFileBrowser()
        {
            try
            {
                lblConnectorMessage.Text = string.Empty;
                _fileBrowser?.Dispose();
                _fileBrowser = null;
                if (_dataConnector != null)
                {
                    string libraryValue = Library.SafeGetTextValue(
                        GetProject().Parameters);
                    if (!string.IsNullOrEmpty(libraryValue))
                    {
                        _fileBrowser = new FileBrowser2(_dataConnector, libraryValue, true, null);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                lblConnectorMessage.ShowError(ex, null);
                return false;
            }
            finally
            {
                // Always passes the result, null included, to the command editor, which must
                // therefore exist when this runs.
                _commandControl.SetFileBrowser(_fileBrowser);
                SetAvailabilityOfControls();
            }
        }

        private void SetAvailabilityOfControls()
        {
            // The message label is visible only while it holds text.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblConnectorMessage.Text),
                lblConnectorMessage);
            GetContext().OnLayoutChanged();
        }


        // Lists the document libraries of the connected site in the library editor
        // If an error occurs a message is shown in 'lblConnectorMessage' and an empty list is shown
        private async Task ShowLibraries()
        {
            if (_dataConnector != null)
            {
                try
                {
                    // The older listing ends in the empty OperationCanceledException catch, which
                    // leaves the refresh button and choices to this newer call.
                    _cts?.Cancel();
                    _cts = new CancellationTokenSource();
                    btnRefresh.SetIsBusy();
                    lblConnectorMessage.Text = string.Empty;
                    // While the listing runs, the choices hold only the current literal library,
                    // or nothing if the library is a non-literal type.
                    if (Library.HasValue && Library.Type == TypifiedTextType.Text)
                    {
                        ctlLibrary.SetChoices(new List<string>() { Library.Value });
                    }
                    else
                    {
                        ctlLibrary.SetChoices(new List<string>());
                    }
                    var driver = new SharePointCommandDriver(_dataConnector);
                    string[] libraryTitles = await driver.ListDocumentLibrariesAsync(_cts.Token);
                    // The fetched titles replace the placeholder choices.
                    ctlLibrary.SetChoices(libraryTitles);
                    btnRefresh.SetIsIdle();
                }
                catch (OperationCanceledException)
                { }
                catch (Exception ex)
                {
                    // On failure the button is reset, the choices are emptied and the error is
                    // shown.
                    btnRefresh.SetIsIdle();
                    ctlLibrary.SetChoices(new List<string>());
                    lblConnectorMessage.ShowError(ex, null);
                }
                finally
                {
                    // Runs on cancellation too, so the label visibility matches its text.
                    SetAvailabilityOfControls();
                }
            }
        }


        /// <summary>
        /// Same sequence as the end of ShowPropertiesOverride, followed by telling the parent that
        /// the edit changed.
        /// </summary>
        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            Connect();
            await ShowLibraries();
            if (_cts != null && _cts.IsCancellationRequested)
            {
                return;
            }
            SetFileBrowser();
            OnChildChanged(EventArgs.Empty);
        }


        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            // The shown message is the literal prefix followed by the error value.
            lblConnectorMessage.Text = "[GetSharedFileDataConnectors] " + e.Value;
            SetAvailabilityOfControls();
        }


        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            GetContext().OnLayoutChanged();
        }

        /// <summary>
        /// Value and type changes can both alter the resolved library text, so the file browser is
        /// rebuilt either way.
        /// </summary>
        private void ctlLibrary_ValueOrTypeChanged(object sender, EventArgs e)
        {
            SetFileBrowser();
            OnChildChanged(EventArgs.Empty);
        }


        private void LoadCommandControl()
        {
            // The old editor's change handler is removed and the editor is taken out of the grid,
            // so it no longer reports changes.
            if (_commandControl != null)
            {
                _commandControl.RemoveValueChangedHandler(OnChildChanged);
                grid.Children.Remove(_commandControl);
            }
            // Each command type gets its own editor, initialised with the action's stored command
            // for that type.
            if (CommandType == SharePointCommandType.ListFiles)
            {
                 _commandControl = new ListFilesControl(CastedAction.CommandListFiles);
            }
            else if (CommandType == SharePointCommandType.DownloadFile)
            {
                _commandControl = new SharePointDownloadFileView(CastedAction.CommandDownloadFile);
            }
            else if (CommandType == SharePointCommandType.DownloadFiles)
            {
                _commandControl = new SharePointDownloadFilesEditor(CastedAction.CommandDownloadFiles);
            }
            else if (CommandType == SharePointCommandType.UploadFile)
            {
                _commandControl = new UploadFileEditor(CastedAction.CommandUploadFile);
            }
            else if (CommandType == SharePointCommandType.UploadFiles)
            {
                _commandControl = new UploadFilesView(CastedAction.CommandUploadFiles);
            }
            else if (CommandType == SharePointCommandType.DeleteFile)
            {
                _commandControl = new SharePointDeleteFileEditor(CastedAction.CommandDeleteFile);
            }
            else if (CommandType == SharePointCommandType.DeleteFiles)
            {
                _commandControl = new SharePointDeleteFilesEditor(CastedAction.CommandDeleteFiles);
            }
            WpfUtil.AddToGrid(_commandControl, grid, 0, 4, 2, 1);
            _commandControl.ShowProperties();
            // The new editor gets the current file browser, which may be null, and reports its
            // edits through OnChildChanged.
            _commandControl.SetFileBrowser(_fileBrowser);
            _commandControl.AddValueChangedHandler(OnChildChanged);
        }


        private void cboCommandType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LoadCommandControl();
            GetContext().OnLayoutChanged();
        }


        /// <summary>
        /// Read from the selector on each access, so it reflects the current choice rather than the
        /// action.
        /// </summary>
        private DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.GetDataConnectorDefinition();

        private TypifiedText Library
        {
            get => ctlLibrary.TypifiedText;
            set => ctlLibrary.TypifiedText = value;
        }

        /// <summary>
        /// Both accessors go through the combo box, so CommandType is the user's current selection,
        /// not the action's.
        /// </summary>
        private SharePointCommandType CommandType
        {
            get => cboCommandType.SelectedEnumValue<SharePointCommandType>();
            set => cboCommandType.SelectedValue = value;
        }


        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Lists the libraries again; the file browser is left as it is.
            await ShowLibraries();
        }

        
        #endregion
    }
}

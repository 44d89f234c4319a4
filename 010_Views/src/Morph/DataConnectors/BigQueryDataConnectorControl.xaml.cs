/*
 * Edits a BigQuery data connector across connection, schemas and advanced tabs. The fields are a
 * private key attachment, a project ID, a schemas control and an export timeout. Validate checks
 * the fields in a fixed order. On a failure it passes a callback that brings forward the tab
 * holding the failing field. The connection test and the project listing each keep their own
 * CancellationTokenSource: starting either one cancels its previous run, and Cancel stops both.
 * Uploading a key fills in the project ID from that key. The pick-project button is enabled only
 * while the key control reports a file name.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.Database.Helpers;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for BigQueryDataConnectorControl.xaml
    /// </summary>
    internal partial class BigQueryDataConnectorControl : DataConnectorEditor
    {
        /// <summary>
        /// CTS for test.
        /// </summary>
        private CancellationTokenSource? _ctsTest;

        /// <summary>
        /// CTS for project list retrieval.
        /// </summary>
        private CancellationTokenSource? _ctsProjects;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BigQueryDataConnectorControl()
        {
            InitializeComponent();
            this.ctlPrivateKey.SetPath(Constants.BigQueryPrivateKeyExtension);
            // The schemas control calls this when it needs a connector built from the current,
            // possibly unsaved, form values.
            this.ctlSchemas.GetPreConfiguredDataConnectorCallback = this.GetDataConnectorForSchemas;
        }

        #region Private Properties

        /// <summary>
        /// Data connector.
        /// </summary>
        private BigQueryDataConnector? CastedDataConnector
        {
            get { return this.DataConnector as BigQueryDataConnector; }
        }
        #endregion
        #region Public Overriding Methods

        /// <summary>
        /// Can test.
        /// </summary>
        public override bool CanTest => true;

        /// <summary>
        /// See base class.
        /// </summary>
        public override void ShowProperties()
        {
            // The key's file name, date and content are loaded together so the attachment control
            // shows the stored key.
            this.ctlPrivateKey.LoadAttachment(this.CastedDataConnector.PrivateKeyFileName, this.CastedDataConnector.PrivateKeyDate, this.CastedDataConnector.PrivateKeyContent);
            this.ProjectId = this.CastedDataConnector.ProjectId;
            // The schemas control is bound to the edited connector itself, and ctlSchemas.Apply in
            // ApplyTo writes the schema settings.
            this.ctlSchemas.DataConnector = this.CastedDataConnector;
            this.ExportTimeout = this.CastedDataConnector.ExportTimeout;

            // Runs after the key is loaded so the pick-project button matches the loaded file
            // name.
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override bool Validate()
        {
            // Each check gets the selector of its own tab, and the first failure returns false
            // before later checks run.
            if (!this.ctlPrivateKey.Validate(this.SelectConnectionTab))
            {
                return false;
            }

            if (!this.txtProjectId.ValidateInput(ResourceStrings.ResolveString(548599807), false, this.SelectConnectionTab, false))
            {
                return false;
            }

            if (!this.ctlSchemas.Validate(this.SelectSchemasTab))
            {
                return false;
            }

            if (!this.numExportTimeout.Validate(Message.DataConnector_ExportTimeout, this.SelectAdvancedTab))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override void Apply()
        {
            this.ApplyTo(this.CastedDataConnector);
        }

        /// <summary>
        /// Called on cancel.
        /// </summary>
        public override void Cancel()
        {
            // Null-conditional because neither source exists until a test or project pick has
            // started.
            this._ctsTest?.Cancel();
            this._ctsProjects?.Cancel();
        }
        #endregion

        /// <summary>
        /// Applies settings to data connector.
        /// </summary>
        private void ApplyTo(BigQueryDataConnector? dataConnector)
        {
            if (dataConnector != null)
            {
                // File name, content and upload date are all taken from the attachment control.
                dataConnector.PrivateKeyFileName = this.ctlPrivateKey.GetFileName();
                dataConnector.PrivateKeyContent = this.ctlPrivateKey.GetContent();
                dataConnector.PrivateKeyDate = this.ctlPrivateKey.GetUploadDate();

                dataConnector.ProjectId = this.ProjectId;

                // Apply receives no connector argument, so it acts on the connector the schemas
                // control holds, not on dataConnector.
                this.ctlSchemas.Apply();

                dataConnector.ExportTimeout = this.ExportTimeout;
            }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override async Task Test()
        {
            // A test only runs when the edited connector is a BigQueryDataConnector.
            if (this.CastedDataConnector != null)
            {
                // A still running earlier test is cancelled before validation, and its source is
                // replaced below.
                this._ctsTest?.Cancel();
                if (!this.Validate())
                {
                    return;
                }

                this._ctsTest = new CancellationTokenSource();
                DialogLauncher.ShowBlockingDialog(this.Localize(ResourceStrings.ResolveString(548601556)), this._ctsTest, this.GetOwnerWindow(), 200);

                // The cancellation catch applies only when the source held in _ctsTest at that
                // moment is cancelled. Any other exception is logged to the connectors logger and
                // shown in the failure dialog. Every path closes the blocking dialog.
                try
                {
                    // Only the key content and the project ID take part in the test, so schema and
                    // timeout settings are checked by Validate but not used here.
                    await BigQueryConnectorHelpers.TestAsync(this.ctlPrivateKey.GetContent(), this.ProjectId, this._ctsTest.Token);
                    DialogLauncher.OnDialogClosed();
                    MessageDialogs.ShowInformation(this.Localize(Message.DataConnector_TestConfigurationSucceeded), this);
                }
                catch (OperationCanceledException) when (this._ctsTest.IsCancellationRequested) { DialogLauncher.OnDialogClosed(); }
                catch (Exception ex) { Loggers.Connectors.Error(ex, ResourceStrings.ResolveString(548601498)); DialogLauncher.OnDialogClosed(); ExceptionDialog.ShowException(ex, Message.DataConnector_TestConfigurationFailed, Window.GetWindow(this)); }
            }
        }

        /// <summary>
        /// Gets pre-configured data connector.
        /// </summary>
        private IDataConnectorWithSchemas? GetDataConnectorForSchemas()
        {
            // Returns null when the form is invalid, so the schemas control gets no connector.
            // Validate also runs the schemas check itself.
            if (!this.Validate())
            {
                return null;
            }

            // The key, project ID and timeout go onto a new connector instead of the edited one.
            BigQueryDataConnector connector = new BigQueryDataConnector();
            this.ApplyTo(connector);
            return connector;
        }

        /// <summary>
        /// Selects connection tab.
        /// </summary>
        private void SelectConnectionTab()
        {
            this.tabControl.SelectedItem = this.tbiConnection;
        }

        /// <summary>
        /// Selects schemas tab.
        /// </summary>
        private void SelectSchemasTab()
        {
            this.tabControl.SelectedItem = this.tbiSchemas;
        }

        /// <summary>
        /// Selects advanced tab.
        /// </summary>
        private void SelectAdvancedTab()
        {
            this.tabControl.SelectedItem = this.tbiAdvanced;
        }

        /// <summary>
        /// Sets availability of UI controls.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // The button is enabled only for a non-empty key file name, and null or "" disables
            // it.
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.ctlPrivateKey.GetFileName()), this.btnPickProjectId);
        }

        private void btnPickProjectId_Click(object sender, RoutedEventArgs e)
        {
            this.PickProject();
        }

        private void ctlPrivateKey_PrivateKeyUploaded(object? sender, ObjectEventArgs<byte[]> e)
        {
            // The project ID read from the uploaded key bytes replaces any ID already typed.
            this.ProjectId = BigQueryConnectorHelpers.GetProjectIdFromPrivateKey(e.Object);
            this.SetAvailabilityOfControls();
        }

        private void ctlPrivateKey_PrivateKeyReset(object sender, EventArgs e)
        {
            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// Retrieves projects list and lets user pick a project.
        /// </summary>
        private async void PickProject()
        {
            // This is an async void method, so every exception is caught here. Any
            // OperationCanceledException is dropped silently, and other failures go to
            // Global.HandleException with the project-list message.
            try
            {
                // Picking again cancels a listing that is still loading, so only the newest
                // request reaches the picker.
                this._ctsProjects?.Cancel();
                this._ctsProjects = new CancellationTokenSource();

                // Passed by ref, oldProject starts as the current ID and holds the chosen item
                // when the picker returns true. ToString turns that item into the new project ID.
                object oldProject = this.ProjectId;
                var projects = await BigQueryConnectorHelpers.GetProjectsListAsync(this.ctlPrivateKey.GetContent(), this._ctsProjects.Token);
                if (SelectFromItemsWindow.ShowPicker(projects, ref oldProject, null, this.Localize("Pick Project"), this.GetOwnerWindow()))
                {
                    this.ProjectId = oldProject.ToString()!;
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Global.HandleException(ex, Message.DataConnector_BigQuery_GetProjectsFailed, null); }
        }
        #region Private Properties

        /// <summary>
        /// Gets or sets project ID.
        /// </summary>
        private string ProjectId
        {
            get
            {
                // Returned as typed, with no trimming.
                return this.txtProjectId.Text;
            }
            set
            {
                this.txtProjectId.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets export timeout.
        /// </summary>
        private int ExportTimeout
        {
            get
            {
                return this.numExportTimeout.GetValueAsInt()!.Value;
            }
            set
            {
                // Assigns the int directly to the numeric control's Value.
                this.numExportTimeout.Value = value;
            }
        }
        #endregion
    }
}

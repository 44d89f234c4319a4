using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class PowerBiCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Set by Connect; null when no connector is selected or getting it threw.
        /// </summary>
        private PowerBiDataConnector _dataConnector;
        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next. Null for a command type without a control.
        /// </summary>
        private CommandEditorBase _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public PowerBiCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public PowerBiCommandAction CastedAction
        {
            get { return (PowerBiCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            ConnectorSelection.AutoSelectConnector<PowerBiDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                nameof(PowerBiDataConnector),
                GetProject(),
                CastedAction.DataConnectorDefinition.Clone());

            // Show the command control
            if (
                _commandControl == null ||
                CommandType != CastedAction.CommandType)
            {
                this.cboCommandType.Initialize(
                    this.CastedAction.CommandType, null);
                this.LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }

            // Get the connector the command control lists the service through.
            Connect();

        }

        /// <summary>
        /// Sets the focus of the control when it is displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }

        /// <summary>
        /// Get the set of changes to the action's properties.
        /// </summary>
        /// <param name="propertyChanges"></param>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {

            if (!this.DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.DataConnectorDefinition),
                    CastedAction.DataConnectorDefinition,
                    this.DataConnectorDefinition);
            }

            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.CommandType),
                    CastedAction.CommandType,
                    CommandType);
            }

            // Null when the command type matched none of the branches in LoadCommandControl.
            _commandControl?.GetPropertyChanges(propertyChanges);

        }

        /// <summary>
        /// Applies the changes to the action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            CastedAction.CommandType = this.CommandType;
            // A command type without a command control keeps the command the type selects.
            if (_commandControl != null)
            {
                _commandControl.Apply();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        /// <summary>
        /// Stops the loads the command control runs.
        /// </summary>
        public override void Dispose()
        {
            _commandControl?.CancelAsync();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets availability of controls.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(
            !String.IsNullOrEmpty(lblMessage.Text),
            lblMessage);
            Container.Resize();
        }

        /// <summary>
        /// Gets the connector of the selected data connector and hands it to the command control.
        /// </summary>
        private bool Connect()
        {

            try
            {
                lblMessage.Text = String.Empty;

                _dataConnector = ctlDataConnector
                    .GetDataConnector<PowerBiDataConnector>();
                return _dataConnector != null;
            }
            catch (Exception ex)
            {
                lblMessage.ShowException(ex, null, String.Empty);
                _dataConnector = null;
                return false;
            }
            finally
            {
                SetDataConnector();
                SetAvailabilityOfControls();
            }

        }

        /// <summary>
        /// Gives the command control the current connector, or none.
        /// </summary>
        private void SetDataConnector()
        {
            _commandControl?.SetDataConnector(_dataConnector);
        }

        /// <summary>
        /// Called when the data connector has been changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void ctlDataConnector_SelectionChanged(
            object sender,
            EventArgs e)
        {
            if (!isRefreshing)
            {
                Connect();
                this.RaisePropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when the layout of the data connector has been changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void ctlDataConnector_LayoutChanged(
            object sender,
            EventArgs e)
        {
            Container.Resize();
        }

        /// <summary>
        /// Loads the appropriate command control based on the command type.
        /// </summary>
        private void LoadCommandControl()
        {

            // Destroy the existing one, if appropriate
            if (_commandControl != null)
            {
                _commandControl.HideLoading();
                _commandControl.CancelAsync();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }

            // Instantiate the control
            if (this.CommandType == PowerBiCommandType.ListDatasets)
            {
                _commandControl = new PowerBiListDatasetsEditor(
                    this.CastedAction.CommandListDatasets);
            }
            else if (this.CommandType == PowerBiCommandType.RefreshDataset)
            {
                _commandControl = new PowerBiRefreshDatasetCommandEditor(
                    this.CastedAction.CommandRefreshDataset);
            }
            else if (this.CommandType == PowerBiCommandType.DeleteRows)
            {
                _commandControl = new PowerBiCommandDeleteRowsControl(
                    this.CastedAction.CommandDeleteRows);
            }
            else if (this.CommandType == PowerBiCommandType.ListDataflows)
            {
                _commandControl = new DataflowsCommandEditor(
                    this.CastedAction.CommandListDataflows);
            }

            // Null when the command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);
            _commandControl.SetActionContainer(Container);
            _commandControl.SetMetaDataset(GetFirstInput());
            _commandControl.ShowProperties();
            SetDataConnector();
            _commandControl.ShowLoading(RaisePropertyChanged);
        }

        /// <summary>
        /// Called when the command type has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboCommandType_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!this.isRefreshing)
            {
                this.LoadCommandControl();
                Container.Resize();
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the data connector definition.
        /// </summary>
        private DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        /// <summary>
        /// The command type.
        /// </summary>
        private PowerBiCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<PowerBiCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}

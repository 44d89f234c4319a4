using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class IncomingWebhooksActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next.
        /// </summary>
        private PropertyEditorBase3 _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public IncomingWebhooksActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public IncomingWebhooksAction CastedAction
        {
            get { return (IncomingWebhooksAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            ConnectorSelection.AutoSelectConnector<WebhookEndpointDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                nameof(WebhookEndpointDataConnector),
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

        #endregion

        #region Private methods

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
                _commandControl.StopWatching();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }

            // Instantiate the control
            if (this.CommandType == IncomingWebhooksCommandType.Receive)
            {
                _commandControl = new IncomingWebhooksCommandReceiveControl(
                    this.CastedAction.CommandReceive);
            }
            else if (this.CommandType == IncomingWebhooksCommandType.Confirm)
            {
                _commandControl = new IncomingWebhooksCommandConfirmControl(
                    this.CastedAction.CommandConfirm);
            }

            // Null when the command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 2, 2, 1);
            // Set before the show: the receive page resizes the container when it lays out its rows.
            _commandControl.SetActionContainer(Container);
            _commandControl.ShowProperties();
            _commandControl.WatchContent(RaisePropertyChanged);
        }

        /// <summary>
        /// Called when the command type has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboCommandType_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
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
        private IncomingWebhooksCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<IncomingWebhooksCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}

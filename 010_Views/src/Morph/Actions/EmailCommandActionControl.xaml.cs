using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Morph.Commands;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class EmailCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// One editor type serves every command; None is the only type that leaves it null.
        /// </summary>
        private EmailCommandEditor _commandControl;
        /// <summary>
        /// Obtained without opening a connection; null when creating it threw.
        /// </summary>
        private Morph.CSContracts.DataConnectors.DataConnectorBase _dataConnector;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public EmailCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public EmailCommandAction CastedAction
        {
            get { return (EmailCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            // Runs before ctlDataConnector.Initialize so the selector starts from the definition
            // after any automatic choice.
            ConnectorSelection.AutoSelectConnector<EmailDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                EmailDataConnector.ClassName,
                this.GetProject(),
                CastedAction.DataConnectorDefinition.Clone());

            // Show the command control
            if (
                _commandControl == null ||
                CommandType != CastedAction.CommandType)
            {
                // Runs while loading, so the combo box handler does not reload the command control
                // a second time.
                this.cboCommandType.Initialize(
                    this.CastedAction.CommandType, null);
                this.LoadCommandControl();
            }
            else
            {
                _commandControl.ShowPropertiesWithFlag();
            }

            // Runs after LoadCommandControl, so a newly created command control first gets the
            // previous _dataConnector and then the current one from the finally block.
            this.GetDataConnector();
            this.SetAvailabilityOfControls();

        }

        /// <summary>
        /// Sets the focus of the control when it is displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            // Focus goes to the connector selector, not the command type as in the Dropbox editor.
            ctlDataConnector.Focus();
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

            _commandControl?.GetPropertyChanges(propertyChanges);

        }

        /// <summary>
        /// Applies the changes to the action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            CastedAction.CommandType = this.CommandType;
            // A None command type leaves no command control, so only the connector and command
            // type are saved.
            if (_commandControl != null)
            {
                _commandControl.Apply();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        /// <summary>
        /// Releases the command control.
        /// </summary>
        public override void Dispose()
        {
            // Disposes only the current command control; controls replaced earlier in
            // LoadCommandControl are removed and stop watching but are not disposed here.
            _commandControl?.Dispose();
        }

        #endregion

        #region Event Handlers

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
        /// Loads the appropriate control based on the command type.
        /// </summary>
        private void LoadCommandControl()
        {

            // Destroy the existing one, if appropriate
            if (_commandControl != null)
            {
                _commandControl.StopWatching();
                grid.Children.Remove(_commandControl);
            }

            // Instantiate the control
            if (this.CommandType == EmailCommandType.MoveToFolder)
            {
                _commandControl = new EmailCommandMoveToFolderControl();
            }
            else if (this.CommandType == EmailCommandType.ListFolders)
            {
                // Listing folders has no settings to edit, so the old control is dropped and nothing is added
                // to the grid.
                _commandControl = null;
            }
            else
            {
                // Every other type, read, unread, delete and delete permanently, uses the same
                // control; SetCommand below gives it the matching command object.
                _commandControl = new EmailCommandMarkDeleteControl();
            }

            if (_commandControl != null)
            {

                // Add the control
                WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);

                if (this.CommandType == EmailCommandType.MoveToFolder)
                {
                    _commandControl.SetCommand(this.CastedAction.CommandMoveToFolder);
                }
                else if (this.CommandType == EmailCommandType.MarkAsRead)
                {
                    _commandControl.SetCommand(this.CastedAction.CommandMarkAsRead);
                }
                else if (this.CommandType == EmailCommandType.MarkAsUnread)
                {
                    _commandControl.SetCommand(this.CastedAction.CommandMarkAsUnread);
                }
                else if (this.CommandType == EmailCommandType.Delete)
                {
                    _commandControl.SetCommand(this.CastedAction.CommandDelete);
                }
                else if (this.CommandType == EmailCommandType.DeletePermanently)
                {
                    _commandControl.SetCommand(this.CastedAction.CommandDeletePermanently);
                }

                // The data connector is assigned before ShowPropertiesWithFlag so the control can
                // use it while showing its values.
                _commandControl.SetActionContainer(Container);
                _commandControl.DataConnector = _dataConnector;
                _commandControl.ShowPropertiesWithFlag();
                // Watching starts after the values are shown, so loading them raises no property
                // change.
                _commandControl.WatchContent(RaisePropertyChanged);
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the data connector definition.
        /// </summary>
        private DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return ctlDataConnector.DataConnectorDefinition;
            }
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
            // During loading, ShowPropertiesOverride calls GetDataConnector itself.
            if (!this.isRefreshing)
            {
                this.GetDataConnector();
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
        /// Called when the command type has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboCommandType_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skipped while loading because ShowPropertiesOverride loads the command control
            // directly.
            if (!this.isRefreshing)
            {
                this.LoadCommandControl();
                Container.Resize();
            }
        }

        /// <summary>
        /// The command type.
        /// </summary>
        private EmailCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<EmailCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        /// <summary>
        /// Gets the data connector from the control.
        /// </summary>
        private void GetDataConnector()
        {

            try
            {
                _dataConnector = ctlDataConnector
                    .GetDataConnector();
                // Cleared only once the connector is obtained; on failure the message shows the
                // exception instead.
                lblMessage.Text = String.Empty;
            }
            catch (Exception ex)
            {
                _dataConnector = null;
                lblMessage.ShowException(ex, null, String.Empty);
            }
            finally
            {
                // Command type None leaves no control, but the message and layout are still
                // updated.
                if (_commandControl != null)
                {
                    _commandControl.DataConnector = _dataConnector;
                }
                SetAvailabilityOfControls();
            }

        }

        #endregion

    }

}

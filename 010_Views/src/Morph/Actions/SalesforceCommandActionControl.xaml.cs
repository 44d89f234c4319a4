using System;
using System.Windows.Controls;
using Morph.Actions;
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
    internal partial class SalesforceCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next. Null for a command type without a control.
        /// </summary>
        private SalesforceCommandControl _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public SalesforceCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public SalesforceCommandAction CastedAction
        {
            get { return (SalesforceCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            ConnectorSelection.AutoSelectConnector<SalesforceDataConnector>(this.CastedAction.DataConnectorDefinition, false);

            // Load the data connector;
            ctlDataConnector.Initialize(
                nameof(SalesforceDataConnector),
                GetProject(),
                CastedAction.DataConnectorDefinition.Clone());

            // A clone, so edits in the box don't touch the action's own name before Apply.
            ObjectName = CastedAction.ObjectName.Clone();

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

            if (!this.ObjectName.Equals(CastedAction.ObjectName))
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.ObjectName),
                    CastedAction.ObjectName,
                    this.ObjectName);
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
            CastedAction.ObjectName = this.ObjectName;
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
            if (this.CommandType == SalesforceCommandType.Delete)
            {
                _commandControl = new SalesforceDeleteCommandEditor(
                    this.CastedAction.CommandDelete);
            }

            // Null when the command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);
            _commandControl.SetActionContainer(Container);
            _commandControl.ShowProperties();
            _commandControl.Watch(RaisePropertyChanged);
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
        /// The name of the Salesforce object.
        /// </summary>
        private TypifiedText ObjectName
        {
            get { return ctlObjectName.TypifiedText; }
            set { ctlObjectName.SetValueWithColumns(value, GetFirstInput()); }
        }

        /// <summary>
        /// The command type.
        /// </summary>
        private SalesforceCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<SalesforceCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}

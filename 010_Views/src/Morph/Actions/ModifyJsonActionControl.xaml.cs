using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class ModifyJsonActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next.
        /// </summary>
        private ModifyJsonControlBase _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public ModifyJsonActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public ModifyJsonAction CastedAction
        {
            get { return (ModifyJsonAction)Action; }
        }

        /// <summary>
        /// The JSON column chosen in this editor; the command controls pick JSON paths from it.
        /// </summary>
        public string ColumnName
        {
            get { return cboColumnName.SelectedValue; }
            set { cboColumnName.LoadItemsFromStrings(GetKnownColumns(value), value, false); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            // Set before the command control is loaded: the command control reads it when attached.
            ColumnName = CastedAction.ColumnName;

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
                _commandControl.RefreshView();
                _commandControl.OnAttached();
            }

        }

        /// <summary>
        /// Sets the focus of the control when it is displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            cboColumnName.Focus();
        }

        /// <summary>
        /// Get the set of changes to the action's properties.
        /// </summary>
        /// <param name="propertyChanges"></param>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {

            if (ColumnName != CastedAction.ColumnName)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.ColumnName),
                    CastedAction.ColumnName,
                    ColumnName);
            }

            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.CommandType),
                    CastedAction.CommandType,
                    CommandType);
            }

            // Null when the command type matched none of the branches in LoadCommandControl.
            _commandControl?.ApplyLink(propertyChanges);

        }

        /// <summary>
        /// Applies the changes to the action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.ColumnName = this.ColumnName;
            CastedAction.CommandType = this.CommandType;
            // A command type without a command control keeps the command the type selects.
            if (_commandControl != null)
            {
                _commandControl.ClearView();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        /// <summary>
        /// Disposing cancels a JSON path load of the command control that is still running.
        /// </summary>
        public override void Dispose()
        {
            _commandControl?.Dispose();
        }

        #endregion

        #region Private methods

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
            if (this.CommandType == ModifyJsonCommandType.ReplaceNodeValue)
            {
                _commandControl = new ModifyJsonReplaceNodeValueEditor(
                    this.CastedAction.CommandReplaceNodeValue);
            }
            else if (this.CommandType == ModifyJsonCommandType.RenameNode)
            {
                _commandControl = new ModifyJsonRenameNodeEditor(
                    this.CastedAction.CommandRenameNode);
            }
            else if (this.CommandType == ModifyJsonCommandType.AddNode)
            {
                _commandControl = new ModifyJsonAddNodeWindow(
                    this.CastedAction.CommandAddNode);
            }
            else if (this.CommandType == ModifyJsonCommandType.DeleteNode)
            {
                _commandControl = new DeleteNodePropertiesControl(
                    this.CastedAction.CommandDeleteNode);
            }
            else if (this.CommandType == ModifyJsonCommandType.Format)
            {
                _commandControl = new ModifyJsonFormatControl(
                    this.CastedAction.CommandFormat);
            }

            // Null when the command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 2, 2, 1);
            _commandControl.SetActionContainer(Container);
            _commandControl.RefreshView();
            // In the grid now, so the command control finds this host's column.
            _commandControl.OnAttached();
            _commandControl.StartWatching(RaisePropertyChanged);
        }

        /// <summary>
        /// Called when the column has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboColumnName_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // The command control enables its JSON path picking once a column is set.
            if (!this.isRefreshing)
            {
                _commandControl?.OnAttached();
            }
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
        /// The command type.
        /// </summary>
        private ModifyJsonCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<ModifyJsonCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}

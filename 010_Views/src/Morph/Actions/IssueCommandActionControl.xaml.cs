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
    internal partial class IssueCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next. Null for a command type without a control.
        /// </summary>
        private CommandControlBase _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public IssueCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public IssueCommandAction CastedAction
        {
            get { return (IssueCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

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
                _commandControl.BuildEditor();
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

            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.CommandType),
                    CastedAction.CommandType,
                    CommandType);
            }

            // Null when the command type matched none of the branches in LoadCommandControl.
            _commandControl?.ApplyParameter(propertyChanges);

        }

        /// <summary>
        /// Applies the changes to the action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.CommandType = this.CommandType;
            // A command type without a command control keeps the command the type selects.
            if (_commandControl != null)
            {
                // Writes the editor's values into its command.
                _commandControl.ResetEditor();
                CastedAction.Command = _commandControl.GetCommand();
            }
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
            if (this.CommandType == IssueCommandType.ListBoards)
            {
                _commandControl = new IssueBoardsDialog(
                    this.CastedAction.CommandListBoards);
            }
            else if (this.CommandType == IssueCommandType.ListIssues)
            {
                _commandControl = new IssueListEditor(
                    this.CastedAction.CommandListIssues);
            }
            else if (this.CommandType == IssueCommandType.UpdateIssue)
            {
                _commandControl = new IssueUpdateCommandEditor(
                    this.CastedAction.CommandUpdateIssue);
            }
            else if (this.CommandType == IssueCommandType.ArchiveIssue)
            {
                _commandControl = new ArchiveIssueDialog(
                    this.CastedAction.CommandArchiveIssue);
            }

            // Null when the command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 1, 2, 1);
            _commandControl.SetActionContainer(Container);
            _commandControl.BuildEditor();
            _commandControl.StartWatching(RaisePropertyChanged);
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
        /// The command type.
        /// </summary>
        private IssueCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<IssueCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}

/*
 * Edits a Jira command action through three parts: a data connector selector, a command type combo
 * box, and a child editor for the chosen command that sits in the grid. ShowPropertiesOverride
 * fills the controls from the action, builds or refreshes the child editor, and then calls
 * Connect. Connect resolves the connector and loads data into that child editor.
 * GetPropertyChangesOverride reports where the controls differ from the action, and Apply writes
 * the control values back to it. Connect and SetAvailabilityOfControls call into _commandControl,
 * so the child editor has to exist before either one runs.
 */
using Morph.CSContracts.DataConnectors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for JiraCommandActionControl.xaml
    /// </summary>
    internal partial class JiraCommandActionControl : ActionEditorBase
    {
        /// <summary>
        /// Set to the connector that Connect last resolved, and reset to null when Connect throws.
        /// </summary>
        private JiraDataConnector _dataConnector = null;
        /// <summary>
        /// The child editor for the current command type. LoadCommandControl replaces it, and it
        /// stays null when the type is not one of the three handled cases.
        /// </summary>
        private JiraCommandControl _commandControl = null;

        public JiraCommandActionControl()
        {
            InitializeComponent();
        }

        public JiraCommandAction CastedAction
        {
            get { return (JiraCommandAction)Action; }
        }

        /// <summary>
        /// The connector control gets a clone of the action's definition, so later edits change the
        /// control's copy and not the action's copy.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            ConnectorSelection.AutoSelectConnector<JiraDataConnector>(CastedAction.DataConnectorDefinition, false);
            ctlDataConnector.Initialize(ResourceStrings.ResolveString(548632118), GetProject(), CastedAction.DataConnectorDefinition.Clone());

            // The editor is rebuilt only if none exists yet or the combo shows a different type
            // than the action. Otherwise the existing editor is re-initialized and keeps its
            // tracking subscription.
            if (_commandControl == null || CommandType != CastedAction.CommandType)
            {
                cboCommandType.Initialize(CastedAction.CommandType);

                LoadCommandControl();
            }
            else 
            {
                _commandControl.InitializeView();
            }

            // Connect runs last because it calls LoadData on the command control set up above.
            _ = Connect();
        }

        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }

        /// <summary>
        /// Each changed value is added with the action's old value first and the control's new
        /// value second, and the child editor then adds its own changes.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548611010), CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548611044), CastedAction.CommandType, CommandType);
            }

            _commandControl?.SetupBindings(propertyChanges);
        }

        /// <summary>
        /// Both the definition and the command type are copied from the controls. Command is
        /// written only when a child editor exists.
        /// </summary>
        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedAction.CommandType = CommandType;

            if (_commandControl != null)
            {
                _commandControl.ResetState();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        #region private methods

        /// <summary>
        /// Called from Connect's finally block, so it runs after every connect attempt, whether it
        /// succeeded or failed. The message label is visible only while it has text.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            _commandControl.OnLoaded();
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);

            Container.Resize();
        }

        /// <summary>
        /// Returns true only when a JiraDataConnector was resolved; callers discard the result. The
        /// message is cleared first so an older notice or error does not stay visible.
        /// </summary>
        private bool Connect()
        {
            try
            {
                lblMessage.Text = string.Empty;

                _dataConnector = ctlDataConnector.GetDataConnector<JiraDataConnector>();

                if (_dataConnector != null)
                {
                    // An OAuth 2 connection that has not been authorized yet only shows the
                    // sign-in notice; data still loads.
                    if (_dataConnector.AuthenticationType == CSContracts.DataConnectors.JiraAuthenticationType.OAuth2 && !_dataConnector.WasAuthorized)
                    {
                        lblMessage.Text = Localize(ResourceStrings.ResolveString(548609620));
                    }

                    _commandControl.LoadData();

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Shows the exception in the message label, and drops the connector so a failed
                // connection is not kept.
                lblMessage.ShowError(ex, GetProject(), null);
                _dataConnector = null;
                return false;
            }
            finally
            {
                SetAvailabilityOfControls();
            }
        }

        #endregion

        #region event handlers

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            // Selection changes are ignored while isRefreshing is set.
            if (!isRefreshing)
            {
                // Reconnects with the newly selected connector, then raises a property change so
                // the change is reported.
                _ = Connect();
                RaisePropertyChanged(EventArgs.Empty);
            }
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            Container.Resize();
        }

        #endregion

        #region utilities

        /// <summary>
        /// Builds the child editor that matches CommandType, passing it the action's command object
        /// for that type. For example, DeleteIssue produces a JiraDeleteIssueView built from
        /// CastedAction.CommandDeleteIssue.
        /// </summary>
        private void LoadCommandControl()
        {
            if (_commandControl != null)
            {
                // The old editor stops tracking and leaves the grid before it is replaced, so it
                // no longer raises property changes.
                _commandControl.EndTracking();
                grid.Children.Remove(_commandControl);
            }

            if (CommandType == CSContracts.JiraCommandType.CreateIssue)
            {
                _commandControl = new JiraCreateIssueDialog(CastedAction.CommandCreateIssue);
            }
            else if (CommandType == CSContracts.JiraCommandType.ChangeIssueStatus)
            {
                _commandControl = new JiraChangeIssueStatusEditor(CastedAction.CommandChangeIssueStatus);
            }
            else if (CommandType == CSContracts.JiraCommandType.DeleteIssue)
            {
                _commandControl = new JiraDeleteIssueView(CastedAction.CommandDeleteIssue);
            }

            if (_commandControl == null)
            {
                return;
            }

            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);
            _commandControl.SetActionContainer(Container);
            // The factory reads the connector from the selector on each call, so the editor always
            // gets the current selection and not a captured one.
            _commandControl.SetConnectorFactory(() =>
            {
                return ctlDataConnector.GetDataConnector<JiraDataConnector>();
            });
            _commandControl.InitializeView();
            // Tracking begins only after the editor is placed, linked to the container and
            // initialized.
            _commandControl.BeginTracking(RaisePropertyChanged);
        }

        #endregion

        /// <summary>
        /// Replaces the child editor when the user picks another command type, then resizes the
        /// container for the new editor's layout.
        /// </summary>
        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isRefreshing)
            {
                LoadCommandControl();
                Container.Resize();
            }
        }

        #region properties

        private CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        /// <summary>
        /// Reads the enum value selected in the combo box; the setter writes SelectedValue
        /// directly.
        /// </summary>
        private CSContracts.JiraCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<CSContracts.JiraCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion
    }
}

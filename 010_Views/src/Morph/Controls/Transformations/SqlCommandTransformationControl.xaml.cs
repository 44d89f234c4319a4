/*
 * Edits a SQL command transformation in a WPF form. A command-type combo box decides which editor
 * control goes into the grid, and a data connector selector supplies the database connector that
 * editor works against. ShowPropertiesOverride loads the transformation into the controls,
 * GetPropertyChangesOverride reports differences, Validate checks the selector and the editor, and
 * Apply writes connector, timeout, command type and command back. The timeout stays in a field,
 * edited through a value dialog, until Apply.
 */
#region using

using System;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using System.Windows;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using System.Collections.Generic;
using Views;
using static Morph.CSContracts.FSharpUtil;

#endregion

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// User control to set the properties of the SqlCommandTransformation.
    /// </summary>
    partial class SqlCommandTransformationControl
    {
        /// <summary>
        /// Current command editor, replaced each time LoadCommandControl runs; while set, its
        /// InvokeCommand event is wired to OnChildChanged.
        /// </summary>
        private CommandEditorBase4 _commandControl;
        /// <summary>
        /// Pending timeout in seconds, taken from the transformation on each show, changed by the
        /// advanced dialog and written back only in Apply.
        /// </summary>
        private int _timeout;


        public SqlCommandTransformationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the 'casted' transformation. In the base method the type of transformation was casted to the transformation type that this control belongs to; 
        /// whenevery you wish to have direct access to the tranformations' properties specific to the concrete type you can use this property.
        /// </summary>
        public SqlCommandTransformation CastedTransformation => (SqlCommandTransformation)GetAction();

        public override void ShowPropertiesOverride()
        {
            // Handlers are detached so that Initialize and RenewTransformationInput below don't
            // rebuild the editor or re-resolve the connector; they are reattached at the end.
            cboCommandType.SelectionChanged -= cboCommandType_SelectionChanged;
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            lblMessage.Content = String.Empty;

            // Fast path: the combo is already filled with the same command type and the selected
            // connector equals the transformation's, so only the editor's contents are reloaded.
            if ((CommandType == CastedTransformation.CommandType) && cboCommandType.HasItems && (DataConnectorDefinition != null) && (DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition)))
            {
                _commandControl.LoadFromCommand();
            }
            else
            {
                // The editor is rebuilt only when the command type differs or the combo is still
                // empty, as on the first show.
                if ((CommandType != CastedTransformation.CommandType) || !cboCommandType.HasItems)
                {
                    cboCommandType.Initialize(CastedTransformation.CommandType);
                    LoadCommandControl();
                }

                ArgumentGuard.CheckDataConnectorType<DbDataConnectorBase>(CastedTransformation.DataConnectorDefinition, true);

                if ((DataConnectorDefinition == null) || (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition)))
                {
                    // The selector receives a clone of the definition, and the editor is then
                    // pointed at the connector the selector resolves.
                    ctlDataConnector.RenewTransformationInput(Strings.InputData, GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
                    _commandControl.SetDataConnectorAndUpdateControls(GetDataConnector());
                    _commandControl.LoadFromCommand();
                }
            }

            // Resetting here discards any timeout chosen in the dialog but not applied.
            _timeout = CastedTransformation.Timeout;

            cboCommandType.SelectionChanged += cboCommandType_SelectionChanged;
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
        }

        public override void SetInitialFocus()
        {
            ctlDataConnector.SetInitialFocus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
            {
                propertyChanges.AddIfChanged(Strings.DataConnector, CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (_timeout != CastedTransformation.Timeout)
            {
                propertyChanges.AddIfChanged(CastedTransformation, Strings.Timeout, CastedTransformation.Timeout, _timeout);
            }
            if (CommandType != CastedTransformation.CommandType)
            {
                propertyChanges.AddIfChanged(Strings.CommandType, CastedTransformation.CommandType, CommandType);
            }
            if (_commandControl != null)
            {
                _commandControl.ReportChanges(propertyChanges);
            }
        }

        /// <summary>
        /// Copies the form state into the transformation.
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition;
            CastedTransformation.Timeout = _timeout;
            CastedTransformation.CommandType = CommandType;
            // The editor must write its UI state into its Command before the next line reads it.
            _commandControl.ApplyToCommand();
            CastedTransformation.Command = _commandControl.Command;
            ctlDataConnector.ApplyAndReloadIfSharedDataConnectorIsSelected(true, true);
        }

        public override bool Validate()
        {
            // The selector is checked first; the first failure returns false without checking the
            // editor.
            if (!ctlDataConnector.Validate(null)) { return false; }
            if (!_commandControl.IsValid()) { return false; }
            return true;
        }

        /// <summary>
        /// Indicates whether this transformation uses any DataConnectors at all.
        /// </summary>
        public override bool UsesDataConnectors => true;

        public override void Dispose()
        {
            if (_commandControl != null)
            {
                // Unsubscribing drops the editor's event link to this control before disposal.
                _commandControl.InvokeCommand -= OnChildChanged;
            }
            base.Dispose();
        }

        private void SetAvailabilityOfControls()
        {
            // Each message label is visible only while it holds a non-empty string; the
            // availability check then runs on the context.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Content as string), lblMessage);
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage2.Content as string), lblMessage2);
            GetContext().InvokeAvailabilityCheck();
        }

        /// <summary>
        /// Removes the old editor, then creates one by CommandType: Custom gives
        /// SqlStatementEditor, Create gives CreateTableView, and any other value gives
        /// DropTruncateEditor. Drop and Truncate share that editor but receive different command
        /// objects below.
        /// </summary>
        private void LoadCommandControl()
        {
            if (_commandControl != null)
            {
                _commandControl.InvokeCommand -= OnChildChanged;
                grid.Children.Remove(_commandControl);
            }

            //put new command control
            if (CommandType == SqlCommandType.Custom)
            {
                _commandControl = new SqlStatementEditor();
            }
            else if (CommandType == SqlCommandType.Create)
            {
                _commandControl = new CreateTableView();
            }
            else
            {
                _commandControl = new DropTruncateEditor();
            }
            WpfUtil.AddToGrid(_commandControl, grid, 0, 4, 3, 1);
            _commandControl.SetContext(GetContext());
            GetContext().InvokeAvailabilityCheck();

            //set values
            if (CommandType == SqlCommandType.Custom)
            {
                _commandControl.Command = CastedTransformation.CommandCustom;
            }
            else if (CommandType == SqlCommandType.Create)
            {
                _commandControl.Command = CastedTransformation.CommandCreate;
            }
            else if (CommandType == SqlCommandType.Drop)
            {
                _commandControl.Command = CastedTransformation.CommandDrop;
            }
            else
            {
                // Truncate and any other value not matched above load CommandTruncate.
                _commandControl.Command = CastedTransformation.CommandTruncate;
            }

            //set control properties and load page
            _commandControl.SetDataConnectorAndUpdateControls(GetDataConnector());
            _commandControl.InvokeCommand += OnChildChanged;
            _commandControl.LoadFromCommand();
        }

        /// <summary>
        /// Shows the timeout dialog bounded from 0 to 1,000,000 and returns true only when it is
        /// confirmed. For example, entering 30 sets _timeout to 30. A null value converts to 0
        /// through Convert.ToInt32.
        /// </summary>
        private bool ShowAdvancedOptions()
        {
            int maximum = 1000000;
            decimal? value = _timeout;

            if (ValueInputDialog.ShowValueDialog(ref value, Strings.Timeout, Strings.TheTimeoutInSecondsTheDefault0MeansNoTimeout, 0, maximum, true, 10, null)) 
            {
                _timeout = Convert.ToInt32(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reflects the selector's current choice, which can differ from the transformation's until
        /// Apply.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.SelectedDataConnectorDefinition;

        /// <summary>
        /// Resolves the selected connector as a DbDataConnectorBase. On an exception, the message
        /// goes to lblMessage2 and null is returned, so the editor is given no connector. The
        /// finally block updates label visibility on both paths.
        /// </summary>
        private DbDataConnectorBase GetDataConnector()
        {
            try
            {
                var connector = ctlDataConnector.GetSelectedDataConnector<DbDataConnectorBase>();
                lblMessage2.Content = String.Empty;
                return connector;
            }
            catch (Exception ex)
            {
                lblMessage2.Content = ex.Message;
                return null;
            }
            finally
            {
                SetAvailabilityOfControls();
            }
        }
        #region Control properties

        public SqlCommandType CommandType
        {
            // Reads the combo's selected value as the enum; the setter only selects a value and
            // does not rebuild the editor by itself.
            get => cboCommandType.SelectedEnumValue<SqlCommandType>();
            set => cboCommandType.SelectedValue = value;
        }

        #endregion

        #region Control events

        /// <summary>
        /// Attached only after ShowPropertiesOverride finishes, so this rebuilds the editor for
        /// user changes to the command type.
        /// </summary>
        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCommandControl();
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            // The guard covers a selection change before any editor exists.
            if (_commandControl != null)
            {
                _commandControl.SetDataConnectorAndUpdateControls(GetDataConnector());
            }
        }

        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, ConnectorErrorEventArgs e)
        {
            // Appends the error value to the message; SetAvailabilityOfControls then makes the
            // label visible.
            lblMessage.Content = Strings.ProblemWithRetrievingSharedDataConnectors + e.Value;
            SetAvailabilityOfControls();
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            GetContext().InvokeAvailabilityCheck();
        }

        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            // OnChildChanged is raised only when the dialog was confirmed, so cancelling leaves
            // the form unchanged.
            if (ShowAdvancedOptions())
            {
                OnChildChanged(EventArgs.Empty);
            }
        }

        #endregion
    }
}

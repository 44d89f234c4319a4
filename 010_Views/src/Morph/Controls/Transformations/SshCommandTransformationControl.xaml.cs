/*
 * Edits an SSH command action: ShowPropertiesOverride copies the action's connector definition,
 * command mode, command text and two flags into WPF controls, GetPropertyChangesOverride reports
 * each value that now differs from the action, Validate checks them, and Apply writes them back.
 * Two radio buttons choose between a calculated expression control and a static text box, and the
 * Commands property reads and writes only the control of the active mode.
 * SetAvailabilityOfControls runs after loading, after a connector error and on each mode switch;
 * it enables the active command control and empties the inactive one.
 */
using System;
using System.Linq;
using System.Windows;
using Views;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
    internal partial class SshCommandActionControl
    {
        public SshCommandActionControl()
        {
            InitializeComponent();
        }

        public SshCommandAction CastedTransformation
        {
            get { return (SshCommandAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // Runs before the selector is initialized, so it starts from the definition after any
            // automatic choice; the selector then edits a clone, so the action stays untouched until Apply.
            ConnectorSelection.AutoSelectConnector<SshDataConnector>(CastedTransformation.DataConnectorDefinition, false);

            ctlDataConnector.Initialize(ResourceStrings.Lookup(1419702627), GetProject(), CastedTransformation.DataConnectorDefinition.Clone());

            // The mode is set before the text because the Commands setter picks its target control
            // from the radio buttons, so the text lands in the control that matches the stored
            // mode.
            UseCalculatedCommands = CastedTransformation.UseCalculatedCommands;
            Commands = CastedTransformation.Commands;
            HaltIfExitCodeIsNotZero = CastedTransformation.HaltIfExitCodeIsNotZero;
            CaptureOutput = CastedTransformation.CaptureOutput;

            // Hides the connector message while it is empty and disables and clears the command
            // control of the inactive mode.
            SetAvailabilityOfControls();
        }

        public override void SetInitialFocus()
        {
            ctlDataConnector.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Compares the selector's edited clone with the stored definition by Equals, so a
            // field-for-field identical definition registers no change.
            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
                propertyChanges.RegisterChange(ResourceStrings.Lookup(1419661836), CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
            if (UseCalculatedCommands != CastedTransformation.UseCalculatedCommands)
                propertyChanges.RegisterChange(ResourceStrings.Lookup(1419691729), CastedTransformation.UseCalculatedCommands, UseCalculatedCommands);
            // String comparison is by value; switching the mode while keeping identical text
            // registers only the mode change.
            if (Commands != CastedTransformation.Commands)
                propertyChanges.RegisterChange(ResourceStrings.Lookup(1419695338), CastedTransformation.Commands, Commands);
            if (HaltIfExitCodeIsNotZero != CastedTransformation.HaltIfExitCodeIsNotZero)
                propertyChanges.RegisterChange(ResourceStrings.Lookup(1419699741), CastedTransformation.HaltIfExitCodeIsNotZero, HaltIfExitCodeIsNotZero);
            if (CaptureOutput != CastedTransformation.CaptureOutput)
                propertyChanges.RegisterChange(ResourceStrings.Lookup(1419695251), CastedTransformation.CaptureOutput, CaptureOutput);
        }

        public override void Apply()
        {
            // A clone is stored so that later edits in the selector do not reach the action.
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedTransformation.UseCalculatedCommands = UseCalculatedCommands;
            CastedTransformation.Commands = Commands;
            CastedTransformation.HaltIfExitCodeIsNotZero = HaltIfExitCodeIsNotZero;
            CastedTransformation.CaptureOutput = CaptureOutput;
        }

        public override bool Validate()
        {
            // Checks stop at the first failure: the connector first, then only the command control
            // of the active mode, so an empty inactive control never fails validation.
            if (!ctlDataConnector.ValidateRequired(null))
                return false;

            if (UseCalculatedCommands)
            {
                if (!ctlCommandsCalculated.ValidateNotEmpty(ResourceStrings.Lookup(1419695338), true))
                    return false;
            }
            else
            {
                if (!ValidationHelper.ValidateTextBox(txtCommandsStatic, ResourceStrings.Lookup(1419695338), false, null, false))
                    return false;
            }

            return true;
        }

        #region Bound properties

        private DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        private bool UseCalculatedCommands
        {
            // IsChecked is a nullable bool; Value assumes the radio button is never left in the
            // indeterminate state.
            get { return rbCommandsCalculated.IsChecked.Value; }
            set
            {
                // Both buttons are set explicitly so that exactly one of them ends up checked for
                // either value.
                rbCommandsStatic.IsChecked = !value;
                rbCommandsCalculated.IsChecked = value;
            }
        }

        private string Commands
        {
            // Only the active control is read, so text left in the other control is never
            // returned.
            get
            {
                if (UseCalculatedCommands)
                    return ctlCommandsCalculated.Expression;

                return txtCommandsStatic.Text;
            }
            set
            {
                if (UseCalculatedCommands)
                    ctlCommandsCalculated.Expression = value;
                else
                    txtCommandsStatic.Text = value;
            }
        }

        private bool HaltIfExitCodeIsNotZero
        {
            get { return chkHaltIfExitCodeIsNotZero.IsChecked.Value; }
            set { chkHaltIfExitCodeIsNotZero.IsChecked = value; }
        }

        private bool CaptureOutput
        {
            get { return chkCaptureOutput.IsChecked.Value; }
            set { chkCaptureOutput.IsChecked = value; }
        }

        #endregion

        #region Event handlers

        void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // If GetException returns null, the label holds the looked-up prefix alone; either way
            // the text is non-empty, so the following call makes the label visible.
            lblConnectorMessage.Text = ResourceStrings.Lookup(1419661881) + e.GetException()?.Message;
            SetAvailabilityOfControls();
        }

        void ctlDataConnector_LayoutChanged(object sender, System.EventArgs e)
        {
            // Without a container the resize is skipped.
            Container?.Resize();
        }

        private void rbCommandsCalculated_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbCommandsStatic_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnPopup_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the current command text; a null result leaves the text
            // unchanged, and any other result replaces it in the active control.
            string text = Morph.Parameters.ParameterizedTextDialog.ShowParameterizedTextDialog(Commands, null, null, Window.GetWindow(this));

            if (text != null)
                Commands = text;
        }

        private void SetAvailabilityOfControls()
        {
            // The label is shown only while it holds text, which is the case after a connector
            // error.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblConnectorMessage.Text), lblConnectorMessage);

            WpfUtil.EnableControls(UseCalculatedCommands, ctlCommandsCalculated);
            WpfUtil.EnableControls(!UseCalculatedCommands, txtCommandsStatic, btnPopup);

            // Clearing the disabled control means a mode switch discards what was typed in the
            // other mode: with "ls" typed as static text, choosing calculated empties the text
            // box, and switching back shows it empty.
            if (!ctlCommandsCalculated.IsEnabled)
                ctlCommandsCalculated.Expression = string.Empty;
            if (!txtCommandsStatic.IsEnabled)
                txtCommandsStatic.Text = string.Empty;
        }

        #endregion
    }
}

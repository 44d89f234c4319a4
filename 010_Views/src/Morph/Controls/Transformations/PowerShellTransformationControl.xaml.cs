/*
 * Edits a PowerShell action: the command text, what is piped into the commands (nothing, one
 * column or the whole table), the column for the column case, and whether output is captured.
 * ShowPropertiesOverride detaches the radio-button handlers, loads the action's values, sets
 * visibility once and then reattaches the handlers. The pipeline type exists only as the checked
 * state of three radio buttons. The column name is compared, validated and applied only when the
 * Column type is selected, so a saved column name stays on the action while another type is
 * chosen.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for PowerShellActionControl.xaml
    /// </summary>
    internal partial class PowerShellActionControl : ActionEditorBase
    {
        public PowerShellActionControl()
        {
            InitializeComponent();
        }

        public PowerShellAction CastedTransformation
        {
            get { return (PowerShellAction)this.Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // Handlers come off before the radio buttons are set, so setting IsChecked while
            // loading does not call SetVisibilityOfControls. Visibility is set once after all
            // values are loaded, and the handlers are added back at the end.
            this.rbInputPipelineNone.Checked -= this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineNone.Unchecked -= this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineColumn.Checked -= this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineColumn.Unchecked -= this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineTable.Checked -= this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineTable.Unchecked -= this.rbInputPipeline_CheckedUnchecked;

            this.Commands = this.CastedTransformation.Commands;
            this.InputPipelineType = this.CastedTransformation.InputPipelineType;
            // GetKnownColumns receives the saved name, so the list holds it alongside the known
            // columns.
            this.cboColumnName.Initialize(this.GetKnownColumns(this.CastedTransformation.ColumnName), this.CastedTransformation.ColumnName);
            this.CaptureOutput = this.CastedTransformation.CaptureOutput;
            this.SetVisibilityOfControls();

            this.rbInputPipelineNone.Checked += this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineNone.Unchecked += this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineColumn.Checked += this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineColumn.Unchecked += this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineTable.Checked += this.rbInputPipeline_CheckedUnchecked;
            this.rbInputPipelineTable.Unchecked += this.rbInputPipeline_CheckedUnchecked;
        }

        public override void SetInitialFocus()
        {
            this.txtCommands.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (this.Commands != this.CastedTransformation.Commands)
            {
                propertyChanges.Add("Commands", this.CastedTransformation.Commands, this.Commands);
            }
            if (this.InputPipelineType != this.CastedTransformation.InputPipelineType)
            {
                propertyChanges.Add("InputPipelineType", this.CastedTransformation.InputPipelineType, this.InputPipelineType);
            }
            // The column name counts as a change only in Column mode. In the other modes an edited
            // combo box is ignored.
            if (this.InputPipelineType == PowerShellInputPipelineType.Column && this.ColumnName != this.CastedTransformation.ColumnName)
            {
                propertyChanges.Add("ColumnName", this.CastedTransformation.ColumnName, this.ColumnName);
            }
            if (this.CaptureOutput != this.CastedTransformation.CaptureOutput)
            {
                propertyChanges.Add("CaptureOutput", this.CastedTransformation.CaptureOutput, this.CaptureOutput);
            }
        }

        public override void Apply()
        {
            this.CastedTransformation.Commands = this.Commands;
            
            this.CastedTransformation.InputPipelineType = this.InputPipelineType;
            // In None or Table mode the action's ColumnName is left as it was.
            if (this.InputPipelineType == PowerShellInputPipelineType.Column)
            {
                this.CastedTransformation.ColumnName = this.ColumnName;
            }
            
            this.CastedTransformation.CaptureOutput = this.CaptureOutput;
        }

        public override bool Validate()
        {
            // A column must be chosen only in Column mode. The command text is checked in every
            // mode.
            if (this.InputPipelineType == PowerShellInputPipelineType.Column && !this.cboColumnName.ValidateSelection("Please select a column.", null))
            {
                return false;
            }
            if (!ValidationHelper.ValidateTextBox(this.txtCommands, "Commands", false, null, false))
            {
                return false;
            }
            
            return true;
        }

        public void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, lblPrevalidation);
            // The column combo box is shown only for the Column pipeline type.
            WpfUtil.SetVisibility(this.InputPipelineType == PowerShellInputPipelineType.Column, cboColumnName);
        }

        private string Commands
        {
            get { return this.txtCommands.Text; }
            set { this.txtCommands.Text = value; }
        }

        private PowerShellInputPipelineType InputPipelineType
        {
            get
            {
                // Checked in order None, then Column. Anything else, including no button checked,
                // reads as Table.
                if ((bool)this.rbInputPipelineNone.IsChecked)
                {
                    return PowerShellInputPipelineType.None;
                }
                if ((bool)this.rbInputPipelineColumn.IsChecked)
                {
                    return PowerShellInputPipelineType.Column;
                }
                return PowerShellInputPipelineType.Table;
            }
            set
            {
                // Any value other than None or Column selects the Table button.
                if (value == PowerShellInputPipelineType.None)
                {
                    this.rbInputPipelineNone.IsChecked = true;
                }
                else if (value == PowerShellInputPipelineType.Column)
                {
                    this.rbInputPipelineColumn.IsChecked = true;
                }
                else
                {
                    this.rbInputPipelineTable.IsChecked = true;
                }
            }
        }

        public string ColumnName
        {
            get { return this.cboColumnName.SelectedValue; }
        }

        private bool CaptureOutput
        {
            // Index 1 means true. Setting true selects index 1 and false selects index 0, and any
            // index other than 1 reads as false.
            get { return this.rsCaptureOutput.SelectedIndex == 1; }
            set { this.rsCaptureOutput.SelectedIndex = value ? 1 : 0; }
        }

        /// <summary>
        /// A single handler serves both Checked and Unchecked on all three pipeline buttons, so
        /// visibility follows every change of type.
        /// </summary>
        private void rbInputPipeline_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            this.SetVisibilityOfControls();
        }

        private void btnPopup_Click(object sender, RoutedEventArgs e)
        {
            // Opens a dialog with the current commands. A non-null result replaces the text, and
            // null leaves it unchanged.
            string resultCommands = Morph.Parameters.ParameterizedTextDialog.ShowParameterizedTextDialog(this.Commands, null, null, Window.GetWindow(this));
            if (resultCommands != null)
            {
                this.Commands = resultCommands;
            }
        }
    }
}

/*
 * Edits an SPSS-import action through a file-input control and a value-labels checkbox, and the
 * two private properties read and write those controls directly, so the controls hold the pending
 * edits. ShowPropertiesOverride loads the action's values into the controls.
 * GetPropertyChangesOverride compares them against the action and records each difference. Apply
 * writes them back. Validation is delegated to the file-input control.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;


namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ImportSpssActionControl.xaml
    /// </summary>
    internal partial class ImportSpssActionControl : ActionEditorBase
    {
        public ImportSpssActionControl()
        {
            InitializeComponent();
        }

        public ImportSpssAction CastedTransformation
        {
            get { return (ImportSpssAction)this.Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // The control receives the Clone result, and GetPropertyChangesOverride later compares
            // the control's definition against the action's with Equals.
            this.InputFileDefinition = this.CastedTransformation.InputFileDefinition.Clone();
            this.UseValueLabels = this.CastedTransformation.UseValueLabels;
        }

        public override void SetInitialFocus()
        {
            this.ctlInputFile.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Equals is used instead of a reference check, so a definition read back with matching
            // contents counts as unchanged.
            if (!this.InputFileDefinition.Equals(this.CastedTransformation.InputFileDefinition))
            {
                // Entries hold the property name, then the action's current value, then the edited
                // value.
                propertyChanges.Add("InputFileDefinition", this.CastedTransformation.InputFileDefinition, this.InputFileDefinition);
            }

            if (this.UseValueLabels != this.CastedTransformation.UseValueLabels)
            {
                propertyChanges.Add("UseValueLabels", this.CastedTransformation.UseValueLabels, this.UseValueLabels);
            }
        }

        public override void Apply()
        {
            // Each property getter reads the controls at call time, so Apply stores whatever the
            // controls show now.
            this.CastedTransformation.InputFileDefinition = this.InputFileDefinition;
            this.CastedTransformation.UseValueLabels = this.UseValueLabels;
        }

        public override bool Validate()
        {
            return this.ctlInputFile.ValidateSource();
        }

        public override bool ValidateRelativePath()
        {
            return this.ctlInputFile.IsRelativePathValid();
        }

        private InputFileDefinition InputFileDefinition
        {
            get
            {
                return this.ctlInputFile.GetDefinition();
            }

            set
            {
                this.ctlInputFile.SetDefinition(value);
            }
        }

        private bool UseValueLabels
        {
            get
            {
                // IsChecked is a nullable bool, and reading Value throws if it is null.
                return this.chkUseValueLabels.IsChecked.Value;
            }

            set
            {
                this.chkUseValueLabels.IsChecked = value;
            }
        }

        private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
        {
            // The null-conditional skips resizing when no container is set.
            this.Container?.Resize();
        }
    }
}

/*
 * Edits an ImportQlikViewAction's input file definition through the ctlInputFile child control.
 * ShowPropertiesOverride loads the action's value into the control, GetPropertyChangesOverride
 * adds a before/after entry when the edited value differs, and Apply writes it back to the action.
 * Validation and focus are handed to the child control.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ImportQlikViewActionControl.xaml
    /// </summary>
    internal partial class ImportQlikViewActionControl : ActionEditorBase
    {
        public ImportQlikViewActionControl()
        {
            InitializeComponent();
        }

        public ImportQlikViewAction CastedTransformation
        {
            get { return (ImportQlikViewAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // Hands the control the result of Clone rather than the action's own object, so the
            // Equals check in GetPropertyChangesOverride still has the action's unedited value to
            // compare against.
            InputFileDefinition = CastedTransformation.InputFileDefinition.Clone();
        }

        public override void SetInitialFocus()
        {
            ctlInputFile.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if(!InputFileDefinition.Equals(CastedTransformation.InputFileDefinition))
                propertyChanges.Add("InputFileDefinition", CastedTransformation.InputFileDefinition, InputFileDefinition);
        }

        public override void Apply()
        {
            CastedTransformation.InputFileDefinition = InputFileDefinition;
        }

        public override bool Validate()
        {
            return ctlInputFile.ValidateSource();
        }

        public override bool ValidateRelativePath()
        {
            return ctlInputFile.IsRelativePathValid();
        }

        #region UI Props

        InputFileDefinition InputFileDefinition
        {
            get { return ctlInputFile.GetDefinition(); }
            set { ctlInputFile.SetDefinition(value); }
        }

        #endregion

        private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
        {
            // Null-conditional, so this does nothing when the editor has no container.
            Container?.Resize();
        }
    }
}

/*
 * Edits an ImportSasAction's input file definition and its UseLabels flag. ShowPropertiesOverride
 * loads both from the action into the ctlInputFile control and the chkUseLabels checkbox,
 * GetPropertyChangesOverride adds one entry for each property whose UI value differs from the
 * action's, and Apply writes both back. Validation and focus go to the file control only, and the
 * checkbox is not validated.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ImportSasActionControl.xaml
    /// </summary>
    internal partial class ImportSasActionControl : ActionEditorBase
    {
        public ImportSasActionControl()
        {
            InitializeComponent();
        }

        public ImportSasAction CastedTransformation
        {
            get { return (ImportSasAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            InputFileDefinition = CastedTransformation.InputFileDefinition.Clone();
            UseLabels = CastedTransformation.UseLabels;
        }

        public override void SetInitialFocus()
        {
            ctlInputFile.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each property is compared and reported on its own, so changing only the checkbox
            // yields a single UseLabels entry.
            if (!InputFileDefinition.Equals(CastedTransformation.InputFileDefinition))
                propertyChanges.Add("InputFileDefinition", CastedTransformation.InputFileDefinition, InputFileDefinition);

            if (UseLabels != CastedTransformation.UseLabels)
                propertyChanges.Add("UseLabels", CastedTransformation.UseLabels, UseLabels);
        }

        public override void Apply()
        {
            CastedTransformation.InputFileDefinition = InputFileDefinition;
            CastedTransformation.UseLabels = UseLabels;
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

        bool UseLabels
        {
            // Reading Value on the nullable IsChecked throws if the checkbox holds null, so this
            // assumes it stays checked or unchecked.
            get { return chkUseLabels.IsChecked.Value; }
            set { chkUseLabels.IsChecked = value; }
        }

        #endregion

        private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
        {
            // Resizes the hosting container, if there is one, after the file control's layout
            // changes.
            Container?.Resize();
        }
    }
}

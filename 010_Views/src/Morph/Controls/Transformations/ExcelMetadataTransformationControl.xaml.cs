/*
 * Edits an Excel-metadata action's file path and mode. The path control gets its open button once
 * the control has loaded, using the project, module and first input. The other methods move the
 * path and mode between the action and the two controls, and leave all validation to the path
 * control.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System.Windows;

namespace Morph.Controls.Transformations
{
    internal partial class ExcelMetadataActionControl
    {
        public ExcelMetadataActionControl()
        {
            InitializeComponent();
            Loaded += control_Loaded;
        }

        /// <summary>
        /// Runs on each Loaded event, so ShowOpenButton is called again if the control is loaded
        /// more than once.
        /// </summary>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            ctlFileName.ShowOpenButton(ResourceStrings.Lookup(1419656241), GetProject(), GetModule(), GetFirstInput(), null);
        }

        public ExcelMetadataAction CastedTransformation
        {
            get { return (ExcelMetadataAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // The path is taken through Clone, and changes are later found with Equals, so a path
            // equal in value to the stored one is not reported as changed.
            FileName = CastedTransformation.FileName.Clone();
            Mode = CastedTransformation.Mode;
        }

        public override void SetInitialFocus()
        {
            ctlFileName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!FileName.Equals(CastedTransformation.FileName))
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419656565), CastedTransformation.FileName, FileName);
            }
            if (Mode != CastedTransformation.Mode)
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419642881), CastedTransformation.Mode, Mode);
            }
        }

        public override void Apply()
        {
            CastedTransformation.FileName = FileName;
            CastedTransformation.Mode = Mode;
        }

        public override bool Validate()
        {
            // Validation consists only of the path control's own checks, with null for both
            // arguments.
            return ctlFileName.Validate(null, null);
        }

        public override bool ValidateRelativePath()
        {
            return ctlFileName.ValidateRelativePath();
        }

        private TypifiedPath FileName
        {
            get { return ctlFileName.TypifiedPath; }
            set { ctlFileName.TypifiedPath = value; }
        }

        private ExcelMetadataMode Mode
        {
            get { return cboMode.SelectedEnumValue<ExcelMetadataMode>(); }
            set { cboMode.Initialize(value); }
        }
    }
}

/*
 * Edits the dataset name of a TestAction through a combo box whose choices are six looked-up
 * resource strings. The overrides meet at the private DatasetName property: ShowPropertiesOverride
 * loads the action's value into the box, Validate requires a selection, GetPropertyChangesOverride
 * records old and new values when they differ, and Apply writes the selection back.
 */
namespace Morph.Controls.Transformations {
    using System.Windows.Controls;

    using Morph.CSContracts;
    using Morph.CSContracts.Actions;

    using Views;

    /// <summary>
    /// Interaction logic for TestTransformationControl.xaml
    /// </summary>
    internal partial class TestActionControl : ActionEditorBase {
        public TestActionControl() {
            InitializeComponent();
            // The item list is filled once here, so the choices stay fixed for the control's
            // lifetime.
            this.cboDatasetName.Items.Add(ResourceStrings.Lookup(1419688086));
            this.cboDatasetName.Items.Add(ResourceStrings.Lookup(1419688101));
            this.cboDatasetName.Items.Add(ResourceStrings.Lookup(1419688127));
            this.cboDatasetName.Items.Add(ResourceStrings.Lookup(1419688270));
            this.cboDatasetName.Items.Add(ResourceStrings.Lookup(1419688298));
            this.cboDatasetName.Items.Add(ResourceStrings.Lookup(1419688318));
        }

        public TestAction CastedTransformation {
            get {
                // Throws an invalid cast exception if the action isn't a TestAction.
                return (TestAction)this.Action;
            }
        }

        public override void ShowPropertiesOverride() {
            this.DatasetName = this.CastedTransformation.DatasetName;
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges) {
            if (this.DatasetName != this.CastedTransformation.DatasetName) {
                // The action's current value is passed before the edited value; equal values add
                // nothing.
                propertyChanges.Add(ResourceStrings.Lookup(1419688214), this.CastedTransformation.DatasetName, this.DatasetName);
            }
        }

        public override void Apply() {
            this.CastedTransformation.DatasetName = this.DatasetName;
        }

        public override bool Validate() {
            // A failed selection check makes Validate return false at once.
            if (!this.cboDatasetName.ValidateSelection(ResourceStrings.Lookup(1419688228), null)) {
                return false;
            }

            return true;
        }

        private string DatasetName {
            get {
                // No selection reads as an empty string, which matches an action whose name is
                // already empty, so no change is recorded.
                if (this.cboDatasetName.SelectedValue == null) return string.Empty;
                return this.cboDatasetName.SelectedValue.ToString();
            }
            set {
                this.cboDatasetName.SelectedValue = value;
            }
        }
    }
}

/*
 * Edits the Mode of a RemoveEmptyColumnsAction through the rsMode selector: shows the stored
 * value, reports a change when it differs, and writes it back on Apply.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for RemoveEmptyColumnsTransformationControl.xaml
    /// </summary>
    internal partial class RemoveEmptyColumnsActionControl
    {
        public RemoveEmptyColumnsActionControl()
        {
            InitializeComponent();
        }

        public RemoveEmptyColumnsAction CastedTransformation { get { return (RemoveEmptyColumnsAction)Action; } }

        public override void ShowPropertiesOverride()
        {
            rsMode.SelectEnumValue(CastedTransformation.Mode);
        }

        public override void SetInitialFocus()
        {
            rsMode.FocusSelected();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (Mode != CastedTransformation.Mode)
                propertyChanges.AddProperty(nameof(CastedTransformation.Mode), CastedTransformation.Mode, Mode);
        }

        public override void Apply()
        {
            CastedTransformation.Mode = Mode;
        }

        /// <summary>
        /// The enum value is read from the selector's index and written back as an index. This only
        /// works if the options are in enum order; for example, index 1 maps to the enum value 1.
        /// </summary>
        private RemoveEmptyColumnsMode Mode
        {
            get { return (RemoveEmptyColumnsMode)rsMode.SelectedIndex; }
            set { rsMode.SelectedIndex = (int)value; }
        }
    }
}

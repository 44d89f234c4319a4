/*
 * Edits a halt transformation in a WPF form: ShowPropertiesOverride copies the transformation's
 * settings into the controls, GetPropertyChangesOverride lists the control values that differ from
 * the stored ones, Validate checks them, and Apply writes them back. The private and public
 * properties map each setting onto a control, so the rest of the code reads and writes the form
 * only through them. The chosen mode decides whether the condition and empty-table controls are
 * shown.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for HaltTransformationControl.xaml
    /// </summary>
    internal partial class HaltTransformationControl : ActionEditorBase
    {
        #region Constructor

        public HaltTransformationControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Editor implementation

        /// <summary>
        /// Re-reads and casts the action on every access, so a non-HaltTransformation action throws
        /// InvalidCastException.
        /// </summary>
        public HaltTransformation CastedTransformation => (HaltTransformation)GetAction();

        public override void ShowPropertiesOverride()
        {
            Mode = CastedTransformation.Mode;
            Condition = CastedTransformation.Condition;
            HaltIfTableIsEmpty = CastedTransformation.HaltIfTableIsEmpty;
            ErrorMessage = CastedTransformation.ErrorMessage;

            // Field names are offered to the condition editor only once the first input's dataset
            // has been calculated.
            if (GetAction().IsFirstInputCalculated)
                ctlCondition.SetFieldNames(GetAction().FirstInput.Dataset.FieldNames);

            // Runs after all values are loaded, so visibility matches the loaded mode.
            SetVisibilityOfControls();
        }

        public override void SetInitialFocus() => rsMode.FocusSelected();

        /// <summary>
        /// Each entry records the stored value first and the edited value second.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (Mode != CastedTransformation.Mode)
                propertyChanges.Add(Resources.SID_PROPERTY_MODE_, CastedTransformation.Mode, Mode);
            if (Condition != CastedTransformation.Condition)
                propertyChanges.Add(Resources.SID_PROPERTY_CONDITION_, CastedTransformation.Condition, Condition);
            if (HaltIfTableIsEmpty != CastedTransformation.HaltIfTableIsEmpty)
                propertyChanges.Add(Resources.SID_PROPERTY_HALT_IF_TABLE_IS_EMPTY_, CastedTransformation.HaltIfTableIsEmpty, HaltIfTableIsEmpty);
            if (ErrorMessage != CastedTransformation.ErrorMessage)
                propertyChanges.Add(Resources.SID_PROPERTY_ERROR_MESSAGE_, CastedTransformation.ErrorMessage, ErrorMessage);
        }

        public override void Apply()
        {
            CastedTransformation.Mode = Mode;
            // In any other mode the stored condition is left unchanged, so text typed there is not
            // saved.
            if (CastedTransformation.Mode == HaltMode.StopEtlIfCondition)
                CastedTransformation.Condition = Condition;
            CastedTransformation.HaltIfTableIsEmpty = HaltIfTableIsEmpty;
            CastedTransformation.ErrorMessage = ErrorMessage;
        }

        public override bool Validate()
        {
            // An empty condition is rejected only when the mode actually uses it.
            if (Mode == HaltMode.StopEtlIfCondition)
                if (!ctlCondition.ValidateNotEmpty(Resources.SID_PROPERTY_CONDITION_, false))
                    return false;
            return true;
        }

        #endregion

        #region Property wiring

        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(Mode == HaltMode.StopEtlIfCondition, ctlCondition, tbEmptyTable, rsEmptyTable);
            // Notifies the context after visibility changes, on load and on every mode selection.
            GetContext().OnPropertyChanged();
        }

        private void rsMode_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            SetVisibilityOfControls();
        }

        private HaltMode Mode
        {
            // The selected index is used directly as the enum value, so rsMode's items must follow
            // HaltMode's numeric order.
            get => (HaltMode)rsMode.SelectedIndex;
            set => rsMode.SelectedIndex = (int)value;
        }

        public string Condition
        {
            get => ctlCondition.Expression;
            set => ctlCondition.Expression = value;
        }

        private bool HaltIfTableIsEmpty
        {
            // Index 0 means halt on an empty table; index 1 means do not.
            get => rsEmptyTable.SelectedIndex == 0;
            set => rsEmptyTable.SelectedIndex = value ? 0 : 1;
        }

        public string ErrorMessage
        {
            get => txtErrorMessage.Text;
            set => txtErrorMessage.Text = value;
        }

        #endregion
    }
}

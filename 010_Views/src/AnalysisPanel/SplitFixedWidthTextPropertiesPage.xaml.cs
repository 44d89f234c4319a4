namespace AnalysisPanel
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;

    /// <summary>
    /// Interaction logic for SplitFixedWidthTextPropertiesPage.xaml
    /// </summary>
    internal sealed partial class SplitFixedWidthTextPropertiesPage : PropertyPageBase
    {
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public SplitFixedWidthTextPropertiesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the SplitFixedWidthTextAction being edited by this control.
        /// </summary>
        public SplitFixedWidthTextAction GetAction()
        {
            return (SplitFixedWidthTextAction)Action;
        }

        /// <summary>
        /// Inherited from PropertyPageBase.ShowProperties. 
        /// </summary>
        public override void ShowProperties()
        {
            InitializeDecimalSeparator(GetAction().DecimalSeparator);
            InitializeThousandSeparator(GetAction().ThousandSeparator);
            InitializeNumericValuesTreatment(GetAction().NumericValuesTreatmentOption);

        }

        /// <summary>
        /// Inherited from PropertyPageBase.Validate.
        /// </summary>
        public override bool Validate()
        {
            // The decimal box is passed so that a failure can be reported against that field.
            if (!SeparatorValidator.ValidateDecimalThousandSeparator(GetDecimalSeparator(), GetThousandSeparator(), decimalSeparatorBox))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inherited from PropertyPageBase.Apply.
        /// </summary>
        public override void Apply()
        {
            // Apply does not validate, so callers must call Validate first.
            GetAction().DecimalSeparator = GetDecimalSeparator();
            GetAction().ThousandSeparator = GetThousandSeparator();
            GetAction().NumericValuesTreatmentOption = GetNumericValuesTreatment();
        }

        /// <summary>
        /// Inherited from PropertyPageBase.SetInitialFocus.
        /// </summary>
        public override void SetInitialFocus()
        {
            decimalSeparatorBox.Focus();
        }

        /// <summary>
        /// Inherited from PropertyPageBase.GetPropertyChanges
        /// </summary>
        public override void GetPropertyChanges(PropertyChangeList result)
        {
            // Each property is logged only when it differs from the action's current value, so
            // Apply must run after this method for the old values to be recorded.
            if (GetDecimalSeparator() != GetAction().DecimalSeparator)
            {
                result.Add("SplitFixedWidthTextControl_PropertyChanged_DecimalSeparator",
                    GetAction().DecimalSeparator, GetDecimalSeparator());
            }

            if (GetThousandSeparator() != GetAction().ThousandSeparator)
            {
                result.Add("SplitFixedWidthTextControl_cbThousandSeparator",
                    GetAction().ThousandSeparator, GetThousandSeparator());
            }

            if (GetNumericValuesTreatment() != GetAction().NumericValuesTreatmentOption)
            {
                result.Add("SplitFixedWidthTextControl_cbNumericValuesTreatmentOption",
                    GetAction().NumericValuesTreatmentOption, GetNumericValuesTreatment());
            }
        }

        /// <summary>
        /// Reports that changing these properties does not require a restart.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override bool RequiresRestart()
        {
            return false;
        }

        /// <summary>
        /// Gets the value of DecimalSeparator.
        /// </summary>
        public DecimalSeparator GetDecimalSeparator()
        {
            return decimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
        }

        /// <summary>
        /// Sets the value of DecimalSeparator.
        /// </summary>
        public void InitializeDecimalSeparator(DecimalSeparator value)
        {
            decimalSeparatorBox.Initialize(value, null);
        }

        /// <summary>
        /// Gets the value of ThousandSeparator.
        /// </summary>
        public ThousandSeparator GetThousandSeparator()
        {
            return thousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
        }

        /// <summary>
        /// Sets the value of ThousandSeparator.
        /// </summary>
        public void InitializeThousandSeparator(ThousandSeparator value)
        {
            thousandSeparatorBox.Initialize(value, null);
        }

        /// <summary>
        /// Gets the value of NumericValuesTreatmentOption.
        /// </summary>
        public NumericValuesTreatmentOption GetNumericValuesTreatment()
        {
            return numericValuesTreatmentBox.SelectedEnumValue<NumericValuesTreatmentOption>();
        }

        /// <summary>
        /// Sets the value of NumericValuesTreatmentOption.
        /// </summary>
        public void InitializeNumericValuesTreatment(NumericValuesTreatmentOption value)
        {
            // Unlike the separator boxes, this box is given ConvertToNumbers as its extra
            // argument.
            numericValuesTreatmentBox.Initialize(value, new[] { NumericValuesTreatmentOption.ConvertToNumbers });
        }
    }
}

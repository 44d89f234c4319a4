using Morph.CSContracts.AdvancedDataTypes;
using Morph.Wpf.Common.Utils;

using static ResourceStrings;
namespace Views
{
    /// <summary>
    /// Interaction logic for IntegerPropertyEditor.xaml
    /// </summary>
    internal sealed partial class IntegerPropertyEditor : DataTypePropertyEditorBase
    {
        #region Constructors

        public IntegerPropertyEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the name and the min/max limits from the property definition into the input box.
        /// The value itself is loaded by LoadFromCondition.
        /// </summary>
        public override void InitializeView()
        {
            nameText.Text = GetProperty().Name;
            valueBox.Minimum = GetProperty().MinValue;
            valueBox.Maximum = GetProperty().MaxValue;
        }

        /// <summary>
        /// Moves the stored value into the input box.
        /// </summary>
        public override void LoadFromCondition()
        {
            SetEnteredValue(GetPropertyValue().Value);
        }

        /// <summary>
        /// Returns the result of validating the entered value against the box limits, with the
        /// property name passed for messages.
        /// </summary>
        public override bool IsValid()
        {
            return valueBox.Validate(GetProperty().Name, null);
        }

        public override void SaveToCondition()
        {
            // Uses .Value on the nullable entered value, so an empty or unparsable entry throws
            // InvalidOperationException. SaveToCondition should follow a successful IsValid.
            GetPropertyValue().Value = GetEnteredValue().Value;
        }

        private int? GetEnteredValue()
        {
            return valueBox.GetValueAsInt();
        }

        private void SetEnteredValue(int? value)
        {
            valueBox.Value = value;
        }

        private new IntegerProperty GetProperty()
        {
            return (IntegerProperty)base.GetProperty();
        }

        private new IntegerPropertyValue GetPropertyValue()
        {
            return (IntegerPropertyValue)base.GetPropertyValue();
        }

        #endregion
    }
}

using Morph.CSContracts.AdvancedDataTypes;
using Morph.Wpf.Common.Utils;

using static Views.ResourceStrings;
namespace Views
{
    /// <summary>
    /// Interaction logic for IntegerPropertyEditor.xaml
    /// </summary>
    internal sealed partial class IntegerPropertyEditor : PropertyEditorBase2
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
        /// The value itself is loaded by SaveFields.
        /// </summary>
        public override void LoadFields()
        {
            nameText.Text = GetProperty().Name;
            valueBox.MinValue = GetProperty().MinValue;
            valueBox.MaxValue = GetProperty().MaxValue;
        }

        /// <summary>
        /// Despite its name, this method moves the stored value into the input box.
        /// </summary>
        public override void SaveFields()
        {
            SetEnteredValue(GetPropertyValue().Value);
        }

        /// <summary>
        /// Returns the result of validating the entered value against the box limits, with the
        /// property name passed for messages.
        /// </summary>
        public override bool HasChanges()
        {
            return valueBox.Validate(GetProperty().Name);
        }

        public override void ApplyChanges()
        {
            // Uses .Value on the nullable entered value, so an empty or unparsable entry throws
            // InvalidOperationException. ApplyChanges should follow a successful HasChanges.
            GetPropertyValue().Value = GetEnteredValue().Value;
        }

        private int? GetEnteredValue()
        {
            return valueBox.GetIntValue();
        }

        private void SetEnteredValue(int? value)
        {
            valueBox.Value = value;
        }

        private IntegerProperty GetProperty()
        {
            return (IntegerProperty)GetDataTypeProperty();
        }

        private IntegerPropertyValue GetPropertyValue()
        {
            return (IntegerPropertyValue)GetDataTypePropertyValue();
        }

        #endregion
    }
}

/*
 * Edits an integer property: Initialize sets the label and the numeric range from the property,
 * LoadValue copies the stored value into the input, and SaveValue writes the input back. Validate
 * is handed to the numeric input.
 */
using Morph.CSContracts.AdvancedDataTypes;

namespace Views
{
	internal sealed partial class IntegerPropertyEditor : EditorBase2
	{
		public IntegerPropertyEditor()
		{
			InitializeComponent();
		}

		private IntegerProperty GetProperty()
		{
			return (IntegerProperty)czj();
		}

		private IntegerPropertyValue GetPropertyValue()
		{
			return (IntegerPropertyValue)czl();
		}

		public override void Initialize()
		{
			NameText.Text = GetProperty().Name;
			// The bounds come from the property and are widened to decimal, the type the input's
			// range uses.
			NumericInput.MinValue = (decimal)GetProperty().MinValue;
			NumericInput.MaxValue = (decimal)GetProperty().MaxValue;
		}

		public override void LoadValue()
		{
			SetInputValue(GetPropertyValue().Value);
		}

		public override bool Validate()
		{
			return NumericInput.Validate(GetProperty().Name, null);
		}

		public override void SaveValue()
		{
			GetPropertyValue().Value = GetInputValue().Value;
		}

		private int? GetInputValue()
		{
			return NumericInput.ToNullableInt();
		}

		private void SetInputValue(int? value)
		{
			// A null value leaves the input empty; otherwise an int such as 5 becomes 5m.
			NumericInput.Value = value.HasValue ? (decimal?)value.Value : null;
		}
	}
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using Morph.Wpf.Common;
using Morph.CSContracts.Parameters;
using Morph.Wpf.Common.Controls.DialogWindows;


namespace Views
{
    /// <summary>
    /// Interaction logic for IntegerPropertyValueControl.xaml
    /// </summary>
    internal sealed partial class IntegerPropertyValueControl : PropertyEditorBase3
    {
        #region CONSTRUCTORS

        public IntegerPropertyValueControl()
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region DIALOG CONTROL

        /// <summary>
        /// The cast throws InvalidCastException if this editor is attached to a non-integer
        /// property.
        /// </summary>
        private IntegerProperty Property()
        {
            return (IntegerProperty)this.GetProperty();
        }

        private IntegerPropertyValue PropertyValue()
        {
            return (IntegerPropertyValue)this.GetPropertyValue();
        }

        /// <summary>
        /// Initialize the gui from the property to work with.
        /// </summary>
        public override void LoadFromProperty() // Initialize the GUI from the property we are working with
        {
            this.NameText.Text = this.Property().Name; // Display the name of the property we are handling
            // The bounds come from the property so that RangeEditor.Validate can check them.
            this.RangeEditor.Minimum = this.Property().MinValue;
            this.RangeEditor.Maximum = this.Property().MaxValue;
        }

        /// <summary>
        /// Displays the property value in the GUI.
        /// </summary>
        public override void PushValueToEditor()
        {
            this.SetControlValue(this.PropertyValue().Value);
        }

        public override bool IsValueValid()
        {
            return this.RangeEditor.Validate(this.Property().Name, null);

        }

        public override void CommitValue() // Apply the control value to the property value
        {
            // .Value on an empty int? throws InvalidOperationException, so this relies on
            // IsValueValid having passed first.
            this.PropertyValue().Value = this.GetControlValue().Value;
        }

        #endregion

        #region PRIVATE

        private int? GetControlValue()
        {
            return this.RangeEditor.GetValueAsInt();
        }

        private void SetControlValue(int? value)
        {
            this.RangeEditor.Value = value;
        }

        #endregion

    }
}

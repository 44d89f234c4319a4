/*
 * Edits an integer property that can instead be set to a flag. Two radio buttons choose between
 * the flag and an explicit integer, and the integer box is enabled only while the flag is off.
 * InitializeView applies the property's name, limits, default value and default flag state.
 * LoadFromCondition and SaveToCondition move the value between the controls and the value object,
 * and IsValid skips integer validation while the flag is chosen.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for IntegerPropertyWithFlagUserControl.xaml
    /// </summary>
    internal sealed partial class IntegerPropertyWithFlagUserControl : DataTypePropertyEditorBase
    {
        public IntegerPropertyWithFlagUserControl()
        {
            InitializeComponent();
        }

        private IntegerPropertyWithFlag IntegerProperyWithFlag => (IntegerPropertyWithFlag)GetProperty();

        private IntegerPropertyWithFlagValue IntegerProperyWithFlagValue => (IntegerPropertyWithFlagValue)GetPropertyValue();

        public override void InitializeView()
        {
            nameLabel.Text = IntegerProperyWithFlag.Name;
            valueBox.Minimum = IntegerProperyWithFlag.MinValue;
            valueBox.Maximum = IntegerProperyWithFlag.MaxValue;
            valueBox.Value = IntegerProperyWithFlag.DefaultValue;
            flagRadio.Content = IntegerProperyWithFlag.FlagLabel;
            
            if (IntegerProperyWithFlag.IsFlagCheckedByDefault)
                flagRadio.IsChecked = true;
            else
                noFlagRadio.IsChecked = true;
        }

        public override void LoadFromCondition()
        {
            FlagValue = IntegerProperyWithFlagValue.Flag;

            // With the flag on, the stored integer is not loaded, so the box keeps the default
            // from InitializeView.
            if (!FlagValue)
                IntegerValue = IntegerProperyWithFlagValue.Value;

            SetControlEnabling();
        }

        /// <summary>
        /// The short-circuit means the value box is validated only when the flag is off.
        /// </summary>
        public override bool IsValid() => FlagValue || valueBox.Validate(IntegerProperyWithFlag.Name, null);

        public override void SaveToCondition()
        {
            IntegerProperyWithFlagValue.Flag = FlagValue;

            // IntegerValue.Value throws if the box yields no integer, so with the flag off this
            // relies on the box holding one.
            if (!IntegerProperyWithFlagValue.Flag)
                IntegerProperyWithFlagValue.Value = IntegerValue.Value;
        }

        /// <summary>
        /// The value box is enabled exactly when the flag radio is not checked.
        /// </summary>
        private void SetControlEnabling() => WpfUtil.EnableControls(!FlagValue, valueBox);

        private void RBFlag_Checked(object sender, RoutedEventArgs e)
        {
            SetControlEnabling();
        }

        private void RBDefaultValue_Checked(object sender, RoutedEventArgs e)
        {
            SetControlEnabling();
        }

        private int? IntegerValue
        {
            get => valueBox.GetValueAsInt();
            set => valueBox.Value = value;
        }

        private bool FlagValue
        {
            // IsChecked.Value throws if the flag radio is in the indeterminate (null) state.
            get => flagRadio.IsChecked.Value;
            set { if (value) flagRadio.IsChecked = true; else noFlagRadio.IsChecked = true; }
        }
    }
}

/*
 * Edits an integer property that can be overridden by a flag, using two options and a numeric
 * input. ShowProperty sets the input's range, default value and flag label from the property
 * definition. LoadValue applies a stored value, and ValidateInput and SaveValue read it back.
 * While the flag option is checked, the numeric input is disabled, skipped by validation and not
 * saved, so the stored Value keeps its previous content.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for IntegerPropertyEditor.xaml
    /// </summary>
    internal sealed partial class IntegerPropertyEditor : PropertyEditorBase
    {
        public IntegerPropertyEditor( )
        {
            InitializeComponent( );
        }

        private IntegerPropertyWithFlag ItemAsIntegerProperty => (IntegerPropertyWithFlag) GetItem( );

        private IntegerPropertyWithFlagValue ItemAsIntegerPropertyValue => (IntegerPropertyWithFlagValue) GetItemValue( );

        public override void ShowProperty( )
        {
            nameText.Text = ( (DataTypePropertyBase) ItemAsIntegerProperty ).Name;
            // The input's Minimum, Maximum and Value are decimals, so the integer limits and
            // default are widened by these casts.
            valueInput.Minimum = (decimal) ( (IntegerProperty) ItemAsIntegerProperty ).MinValue;
            valueInput.Maximum = (decimal) ( (IntegerProperty) ItemAsIntegerProperty ).MaxValue;
            valueInput.Value = (decimal) ( (IntegerProperty) ItemAsIntegerProperty ).DefaultValue;
            flagOption.Content = ItemAsIntegerProperty.FlagLabel;
            if (ItemAsIntegerProperty.IsFlagCheckedByDefault)
                flagOption.IsChecked = true;
            else
                defaultOption.IsChecked = true;
        }

        public override void LoadValue( )
        {
            // When the stored flag is set, the stored Value is not loaded, so the input keeps what
            // it already shows.
            SetFlagChecked( ItemAsIntegerPropertyValue.Flag );
            if (!IsFlagChecked( ))
                SetInputValue( ItemAsIntegerPropertyValue.Value );
            EnableControls( );
        }

        public override bool ValidateInput( )
        {
            // The check short-circuits: with the flag checked, the numeric input is never
            // validated; otherwise it must pass Validate.
            return IsFlagChecked( )
                || valueInput.Validate( ( (DataTypePropertyBase) ItemAsIntegerProperty ).Name, null );
        }

        public override void SaveValue( )
        {
            ItemAsIntegerPropertyValue.Flag = IsFlagChecked( );
            // The nullable input is unwrapped with .Value, which throws if it holds no number.
            // With the flag set, Value is left as it was.
            if (!ItemAsIntegerPropertyValue.Flag)
                ItemAsIntegerPropertyValue.Value = GetInputValue( ).Value;
        }

        private void EnableControls( )
        {
            WpfUtil.EnableControls( !IsFlagChecked( ),
                                valueInput );
        }

        private void OptionButton_Checked( object sender, RoutedEventArgs e )
        {
            EnableControls( );
        }

        private int? GetInputValue( )
        {
            return valueInput.GetIntegerValue( );
        }

        private void SetInputValue( int? value )
        {
            valueInput.Value = value;
        }

        private bool IsFlagChecked( )
        {
            // IsChecked is a nullable bool, and .Value throws if it is null.
            return flagOption.IsChecked.Value;
        }

        private void SetFlagChecked( bool isChecked )
        {
            // A false flag is applied by checking defaultOption, never by setting flagOption to
            // false.
            if (isChecked)
                flagOption.IsChecked = true;
            else
                defaultOption.IsChecked = true;
        }
    }
}

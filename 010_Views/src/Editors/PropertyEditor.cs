using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.AdvancedDataTypes;

namespace Editors
{
    /// <summary>
    /// The editor of one property of a data type in PropertyValuesEditor (the advanced column
    /// dialog): the property's name over an input for its value. LoadValue shows the value, Validate
    /// checks the input, Commit writes it back into the value.
    /// </summary>
    internal abstract class PropertyEditor : UserControl
    {
        protected readonly TextBlock label = new TextBlock { Margin = new Thickness(0, 0, 0, 2) };
        protected readonly TextBox input = new TextBox();
        protected readonly StackPanel panel = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
        private DataTypePropertyBase property;
        private DataTypePropertyValueBase propertyValue;

        protected PropertyEditor()
        {
            panel.Children.Add(label);
            panel.Children.Add(input);
            Content = panel;
        }

        public DataTypePropertyBase GetProperty() => property;

        public void SetProperty(DataTypePropertyBase value)
        {
            property = value;
            label.Text = value.Name;
        }

        public DataTypePropertyValueBase GetPropertyValue() => propertyValue;

        public void SetPropertyValue(DataTypePropertyValueBase value)
        {
            propertyValue = value;
        }

        public abstract void LoadValue();

        public abstract bool Validate();

        public abstract void Commit();

        public virtual void UpdateToolTip()
        {
        }
    }

    /// <summary>
    /// A whole number between the property's minimum and maximum.
    /// </summary>
    internal class IntegerEditor : PropertyEditor
    {
        protected IntegerProperty IntegerProperty => (IntegerProperty)GetProperty();

        public override void LoadValue()
        {
            input.Text = ((IntegerPropertyValue)GetPropertyValue()).Value.ToString(CultureInfo.CurrentCulture);
        }

        public override bool Validate()
        {
            if (TryGetNumber(out _))
            {
                return true;
            }
            MessageDialogs.ShowError(string.Format(CultureInfo.CurrentCulture, "{0}: enter a whole number from {1} to {2}.", IntegerProperty.Name, IntegerProperty.MinValue, IntegerProperty.MaxValue), this);
            input.Focus();
            return false;
        }

        public override void Commit()
        {
            if (TryGetNumber(out int number))
            {
                ((IntegerPropertyValue)GetPropertyValue()).Value = number;
            }
        }

        public override void UpdateToolTip()
        {
            input.ToolTip = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", IntegerProperty.MinValue, IntegerProperty.MaxValue);
        }

        protected bool TryGetNumber(out int number)
        {
            return int.TryParse(input.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out number)
                && number >= IntegerProperty.MinValue && number <= IntegerProperty.MaxValue;
        }
    }

    /// <summary>
    /// A whole number with a flag: while the flag is checked its text (FlagValue) stands in place of
    /// the number, which is then not asked for.
    /// </summary>
    internal sealed class IntegerFlagEditor : IntegerEditor
    {
        private readonly CheckBox flag = new CheckBox { Margin = new Thickness(0, 2, 0, 0) };

        public IntegerFlagEditor()
        {
            panel.Children.Add(flag);
            flag.Checked += (sender, e) => input.IsEnabled = false;
            flag.Unchecked += (sender, e) => input.IsEnabled = true;
        }

        private IntegerPropertyWithFlagValue Value => (IntegerPropertyWithFlagValue)GetPropertyValue();

        public override void LoadValue()
        {
            flag.Content = ((IntegerPropertyWithFlag)GetProperty()).FlagLabel;
            input.Text = Value.Value.ToString(CultureInfo.CurrentCulture);
            flag.IsChecked = Value.Flag;
            input.IsEnabled = !Value.Flag;
        }

        public override bool Validate()
        {
            return flag.IsChecked == true || base.Validate();
        }

        public override void Commit()
        {
            Value.Flag = flag.IsChecked == true;
            if (!Value.Flag && TryGetNumber(out int number))
            {
                Value.Value = number;
            }
        }
    }
}

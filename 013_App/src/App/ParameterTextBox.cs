/*
 * Read-only text box that shows a bound parameter: its evaluated value once it has been evaluated,
 * otherwise its raw value, and empty text when no parameter is set.
 */
namespace App
{
    #region

    using Morph.CSContracts.Parameters;
    using System.Windows;

    #endregion

    internal sealed class ParameterTextBox : ClearableTextBox
    {
        private ParameterBase parameter;

        public ParameterTextBox()
        {
            this.Height = 24;
            this.IsReadOnly = true;
        }

        /// <summary>
        /// Binds two-way by default, and each new value is shown through ShowParameter.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(
            "Parameter",
            typeof(ParameterBase),
            typeof(ParameterTextBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnParameterChanged)));

        private static void OnParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterTextBox)d).ShowParameter((ParameterBase)e.NewValue);
        }

        public ParameterBase Parameter
        {
            get
            {
                return (ParameterBase)this.GetValue(ParameterProperty);
            }

            set
            {
                this.SetValue(ParameterProperty, value);
            }
        }

        public void ShowParameter(ParameterBase value)
        {
            this.parameter = value;

            if (this.parameter != null)
            {
                // The text is set once per call and does not follow later changes made on the
                // parameter itself.
                this.Text = this.parameter.IsEvaluated ? this.parameter.EvaluatedValueToString() : this.parameter.Value;
            }
            else
            {
                this.Text = string.Empty;
            }
        }
    }
}

/*
 * A read-only text box, 24 units high, that shows a ParameterBase. Setting the Parameter
 * dependency property calls UpdateText, which refreshes the shown text.
 */
using Morph.CSContracts.Parameters;
using System.Windows;

namespace Views
{
    internal sealed class ParameterTextBox : CatalogTextBox
    {
        public ParameterTextBox()
            : base()
        {
            Height = 24;
            IsReadOnly = true;
        }

        /// <summary>
        /// Binds two-way by default. Every change of the value, including a change to null, reaches
        /// UpdateText through OnParameterPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register(
                "Parameter", typeof(ParameterBase), typeof(ParameterTextBox),
                new FrameworkPropertyMetadata(null,
                                              FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                              OnParameterPropertyChanged));

        private static void OnParameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (ParameterTextBox)d;

            t.UpdateText((ParameterBase)e.NewValue);
        }

        public ParameterBase Parameter
        {
            get { return (ParameterBase)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        private ParameterBase _parameter;

        /// <summary>
        /// Shows an empty text for null. Otherwise it shows the evaluated value as a string when
        /// the parameter is evaluated, and the raw Value when it is not.
        /// </summary>
        public void UpdateText(ParameterBase parameter)
        {
            _parameter = parameter;

            if (_parameter == null)
                Text = string.Empty;
            else
                Text = _parameter.IsEvaluated ? _parameter.EvaluatedValueToString() : _parameter.Value;
        }
    }
}

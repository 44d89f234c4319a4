namespace App.Views {
    using System.Windows;
    using Morph.CSContracts.Parameters;

    /// <summary>
    /// A read-only text box that shows a parameter.
    /// </summary>
    internal sealed class ParameterTextBox : NewsTextBox
    {
        /// <summary>
        /// A value that is to be displayed.
        /// </summary>
        private ParameterBase parameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterTextBox"/> class.
        /// </summary>
        public ParameterTextBox()
        {
            // The box is read-only, so its text changes only through ShowParameter, including the
            // changes made by the bound property.
            Height = 24;
            IsReadOnly = true;
        }


        /// <summary>
        /// Binds two-way by default, so a binding without an explicit Mode still writes back to its
        /// source.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ParameterProperty = System.Windows.DependencyProperty.Register(ResourceStrings.bcp(1620350835), typeof(ParameterBase), typeof(ParameterTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnParameterChanged));


        /// <summary>
        /// Runs on every value change and routes the new value through ShowParameter, so setting
        /// the property and calling the method directly give the same text.
        /// </summary>
        private static void OnParameterChanged(DependencyObject e, DependencyPropertyChangedEventArgs s)
        {
            ((ParameterTextBox)e).ShowParameter((ParameterBase)s.NewValue);
        }


        /// <summary>
        /// Gets or sets the parameter to display.
        /// </summary>
        public ParameterBase Parameter
        {
            get { return (ParameterBase)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }


        /// <summary>
        /// Display a parameter.
        /// </summary>
        /// <param name="data">A value that is to be displayed.</param>
        public void ShowParameter(ParameterBase data)
        {
            parameter = data;

            if (parameter != null)
            {
                // An evaluated parameter shows its evaluated result; otherwise the raw Value is
                // shown.
                if (parameter.IsEvaluated)
                    this.Text = parameter.EvaluatedValueToString();
                else
                    this.Text = parameter.Value;
            }
            else
            {
                // A null parameter clears the text rather than leaving the previous value in
                // place.
                this.Text = string.Empty;
            }
        }
    }
}

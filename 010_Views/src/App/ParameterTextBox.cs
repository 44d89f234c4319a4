/*
 * A read-only text box that shows a parameter's evaluated value. Setting the Parameter dependency
 * property, by binding or in code, fires OnParameterChanged, which hands the new value to
 * UpdateText to refresh the displayed text.
 */
namespace App {
    using global::System.Windows;
    using global::System.Windows.Controls;
    using global::Morph.CSContracts.Parameters;

    internal sealed class ParameterTextBox :
        TextBox

    {
        /// <summary>
        /// Last parameter passed to UpdateText; it can differ from Parameter when UpdateText is
        /// called directly.
        /// </summary>
        private Parameter currentParameter;
        
        public ParameterTextBox() {
            this.Height = 23;
            this.Style = (Style)this.FindResource(LocalizedStrings.ado(579552708));
			// Read-only so the user cannot type over the displayed value.
			this.IsReadOnly = true;
        }
		
		
         /// <summary>
         /// Defaults to null, binds two-way unless a binding says otherwise, and runs
         /// OnParameterChanged on every change.
         /// </summary>
         public static readonly global::System.Windows.DependencyProperty ParameterProperty =
            global::System.Windows.DependencyProperty.Register
            (
            LocalizedStrings.ado(579552642),
               
            typeof(Parameter),
            
            typeof(ParameterTextBox),
            
            new global::System.Windows.FrameworkPropertyMetadata
            (
               (object)null,
               global::System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
              new global::System.Windows.PropertyChangedCallback(OnParameterChanged)));

        private static void OnParameterChanged(global::System.Windows.DependencyObject e, global::System.Windows.DependencyPropertyChangedEventArgs v)
        {
            (e as ParameterTextBox).UpdateText((v.NewValue as Parameter));
        }

        public Parameter Parameter
        {
            get { return (Parameter)this.GetValue(ParameterProperty); }
            set { this.SetValue(ParameterProperty, value); }
        }
		
		
		/// <summary>
		/// Shows the evaluated value of the parameter in this text box.
		/// </summary>
		public void UpdateText(Parameter e)
		{
		currentParameter = e;
		if (currentParameter != null)
		{
		this.Text = currentParameter.EvaluatedValueToString(null);
		}
		else
		{
		this.Text = string.Empty;
		}
		}
    }
}

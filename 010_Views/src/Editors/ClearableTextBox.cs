using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Editors
{
	/// <summary>
	/// This class implements a text box with a clear button.
	/// </summary>
	internal class ClearableTextBox : TextBox
	{
		#region Fields

		private Border _clearButton;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ClearableTextBox"/> class.
		/// </summary>
		public ClearableTextBox()
		{
			// FindResource throws if "validateTextBoxStyle" is not found among the available
			// resources.
			this.Style = (Style)this.FindResource("validateTextBoxStyle");
		}

		#endregion // Constructors

		#region Methods

        /// <summary>
        /// This method is invoked when the template tree is applied to the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template may not contain a ClearBorder, or it may not be a Border; in either
            // case the clear button is simply absent. The handler is attached again each time the
            // template is applied.
            _clearButton = (Border)this.GetTemplateChild("ClearBorder");
            if (_clearButton != null)
            {
                _clearButton.MouseLeftButtonUp +=
                    new MouseButtonEventHandler(this.ClearBorderMouseLeftButtonUpHandler);
            }

            // Sets the clear button's initial enabled state from the text that is already there.
            this.ClearHandler();

            base.OnApplyTemplate();
        }

        /// <summary>
        /// This method is called when the Text property of the TextBox is changed.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            this.ClearHandler();
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Enables the clear button only when there is text.
        /// </summary>
        private void ClearHandler()
        {
            if (_clearButton != null)
            {
                // The clear button is enabled only when the text is non-empty.
                _clearButton.IsEnabled = (string.IsNullOrEmpty(this.Text) == false);
            }
        }

        /// <summary>
        /// Validates the TextBox.
        /// </summary>
        /// <param name="errorMessage">The error message to return if validation fails.</param>
        /// <returns>True if the TextBox validates, otherwise false and errorMessage displayed.</returns>
        public bool ValidateNotEmpty(string errorMessage)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                this.Focus();
                // errorMessage is inserted into the resource format string; it is not shown on its
                // own.
                Morph.Wpf.Common.Utils.MessageBoxUtil.ErrorMessageBox(
                    string.Format(
                        Morph.Properties.Resources.FIELD_CANNOT_BE_EMPTY_MESSAGE,
                        errorMessage),
                    null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method is called when the mouse left button is released.
        /// </summary>
        private void ClearBorderMouseLeftButtonUpHandler(
            object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Clear();
        }

		#endregion // Methods
	}
}

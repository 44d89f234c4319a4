/*
 * A text box with a template part named Eraser that clears the text on a left click and is enabled
 * only while there is text. RequireText prompts the user when the box is empty.
 */
using System.Windows;
using System.Windows.Controls;


namespace Views
{
    class ClearableTextBox : TextBox
    {
        public ClearableTextBox()
        {
            this.Style = (Style)this.FindResource("InlineTextBox");
        }

        private Border Eraser;

        public override void OnApplyTemplate()
        {
            this.Eraser = (Border)this.GetTemplateChild("Eraser");
            if (this.Eraser != null)
                this.Eraser.MouseLeftButtonUp += (e, v) => this.Clear();
            this.UpdateEraserIsEnabled();
            base.OnApplyTemplate();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            this.UpdateEraserIsEnabled();
            base.OnTextChanged(e);
        }

        private void UpdateEraserIsEnabled()
        {
            if (this.Eraser != null)
            {
                this.Eraser.IsEnabled = !string.IsNullOrEmpty(this.Text);
            }
        }

        /// <summary>
        /// Returns true for any non-empty text. Otherwise it focuses the box, shows a message
        /// asking the user to specify the given item, and returns false.
        /// </summary>
        public bool RequireText(string item)
        {
            if (!string.IsNullOrEmpty(this.Text))
                return true;
            this.Focus();
            MessageService.ShowMessage(string.Format("Please specify {0}.", item), null);
            return false;
        }

    }
}

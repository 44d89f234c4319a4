/*
 * A modal dialog with an input box and a value box, resizable by its grip and sized to its content
 * width. TryEdit puts the given text in the input box and shows the dialog. On acceptance it
 * returns true with the value box's text; otherwise it returns false and an empty string.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class TextInputDialog : DialogWindowBase
    {

        #region Constructors

        public TextInputDialog()
        {
            InitializeComponent();
        }

        #endregion

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Width;
        }

        /// <summary>
        /// Calls rbu for "TextBox" and removes the window's maximize and minimize buttons.
        /// </summary>
        private void dje_zYW8NE5JR6GELN52_ejd(object e, RoutedEventArgs s)
        {
            this.rbu<Button>("TextBox", new string[0]);
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
        }

        /// <summary>
        /// Setting DialogResult to true closes the modal dialog and makes ShowDialog return true.
        /// </summary>
        private void orm(object e, RoutedEventArgs s)
        {
            DialogResult = new bool?(true);
        }

        public string GetInputText()
        {
            return inputBox.Text;
        }

        public void SetInputText(string e)
        {
            inputBox.Text = e;
        }

        public string Value
        {
            get
            {
                return valueBox.Text;
            }
            set
            {
                valueBox.Text = value;
            }
        }

        /// <summary>
        /// The text is shown in the input box, but the result is read from the value box.
        /// </summary>
        public static bool TryEdit(string e, out string s)
        {
            var input = new TextInputDialog();
            input.SetInputText(e);
            var input2 = input;
            // ShowDialog returns false when the dialog closes without a result, so Value is always
            // a definite bool here.
            var value = input2.ShowDialog().Value;
            if (value)
            {
                s = input2.Value;
                return value;
            }
            s = string.Empty;
            return value;
        }
    }
}

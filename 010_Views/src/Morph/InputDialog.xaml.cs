/*
 * A modal text-entry dialog that returns a trimmed string through the static ShowDialog helper.
 * That helper configures the dialog's text, owner, line mode, title, optional length limit, button
 * caption, required message and Remove button before showing it. OK accepts only non-empty text
 * unless a Remove button is present. Remove clears the text and accepts, so callers see an empty
 * string as a removal. Text changes and loading keep the Remove button enabled only while there is
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    internal partial class InputDialog : DialogWindowBase
    {
        public InputDialog()
        {
            // This replaces the empty initializer value and is set before InitializeComponent.
            // ShowDialog may override it with a caller-supplied message.
            RequiredMessage = LocalizeText("Value is required;Value cannot be null;Value cannot be empty;");
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Allow resizing with a grip
            ResizeMode = ResizeMode.CanResizeWithGrip;

            // Turn off AutoSize
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnActivated(EventArgs e)
        {
            // Runs on every activation, so returning to the window puts the caret back in the text
            // box.
            txtText.Focus();
            base.OnActivated(e);
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyStyles<Button>("ButtonTemplateKey", Array.Empty<string>());
            // Runs after load so the Remove button starts disabled when the initial text is empty.
            SetAvailabilityOfControls();
        }

        private void txtText_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first makes Accept see empty text. It still accepts because the Remove
            // button only exists when HasRemoveButton is true.
            Text = string.Empty;
            Accept();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        public string Text
        {
            // Callers always receive trimmed text: " abc " comes back as "abc".
            get => txtText.Text.Trim();
            set => txtText.Text = value;
        }

        public int MaxLength
        {
            get => txtText.MaxLength;
            set => txtText.MaxLength = value;
        }

        private bool _hasRemoveButton;
        public bool HasRemoveButton
        {
            get => _hasRemoveButton;
            // The assignment expression stores the flag and passes the same value on, so the field
            // and the button's visibility change together.
            set => WpfUtil.SetVisibility(_hasRemoveButton = value, btnRemove);
        }

        public bool IsSingleLine
        {
            get
            {
                // Line mode is read back from AcceptsReturn, so it reflects whichever branch of
                // the setter ran last.
                return !this.txtText.AcceptsReturn;
            }
            set
            {
                if (value)
                {
                    this.txtText.AcceptsReturn = false;
                    this.txtText.AcceptsTab = false;
                    // Single-line mode swaps in a Style, while multi-line mode below swaps in a
                    // ControlTemplate.
                    this.txtText.Style = (Style)this.FindResource("SingleLineTextBoxStyle");
                    this.txtText.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    this.txtText.TextWrapping = TextWrapping.NoWrap;
                    this.txtText.Height = 24;
                    // Fixes the window at 120 in single-line mode; multi-line lifts the cap again.
                    this.Height = 120;
                    this.MaxHeight = 120;
                }
                else
                {
                    this.txtText.AcceptsReturn = true;
                    this.txtText.AcceptsTab = true;
                    this.txtText.Template = (ControlTemplate)this.FindResource("DefaultTextBoxTemplate");
                    this.txtText.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    this.txtText.TextWrapping = TextWrapping.Wrap;
                    // NaN lets the text box size to its layout instead of a fixed height.
                    this.txtText.Height = double.NaN;
                    this.MaxHeight = double.PositiveInfinity;
                    this.Height = 300;
                }
                // Copying Height into MinHeight sets the lower bound per mode. Single-line mode is
                // pinned at 120 because MaxHeight is also 120. Multi-line mode can grow from 300
                // without limit.
                this.MinHeight = this.Height;
            }
        }

        public string OkButtonText
        {
            get => btnOk.Content.ToString();
            set => btnOk.Content = value;
        }

        private string RequiredMessage { get; set; } = string.Empty;

        private void Accept()
        {
            // An empty trimmed value is refused only when there is no Remove button. DialogResult
            // is then left unset, so the window stays open.
            if (!HasRemoveButton && string.IsNullOrEmpty(Text))
            {
                MessageDialogs.ShowError(this.RequiredMessage, this);
                txtText.Focus();
                return;
            }
            // Setting DialogResult closes the modal window, and the value becomes the return of
            // ShowDialog.
            this.DialogResult = true;
        }

        private void SetAvailabilityOfControls()
        {
            // Without a Remove button this does nothing, since the button is hidden anyway.
            if (this._hasRemoveButton)
            {
                this.btnRemove.IsEnabled = !string.IsNullOrEmpty(this.Text);
            }
        }

        public static bool ShowDialog(ref string text, string title = null, int maxLength = 0, bool isSingleLine = false, bool hasRemoveButton = true,
            string okButtonText = null, string requiredMessage = null, Window owner = null)
        {
            InputDialog dlg = new()
            {
                Text = text,
                Owner = owner,
                IsSingleLine = isSingleLine,
                Title = !string.IsNullOrEmpty(title) ? title.Localize() : AppUtil.GetApplicationProductName(),
            };
            // Zero or negative keeps the text box's existing MaxLength, which for a WPF TextBox
            // defaults to no limit.
            if (maxLength > 0)
            {
                dlg.MaxLength = maxLength;
            }
            if (!string.IsNullOrEmpty(okButtonText))
            {
                dlg.OkButtonText = okButtonText;
            }
            if(!string.IsNullOrEmpty(requiredMessage))
            {
                dlg.RequiredMessage = requiredMessage;
            }
            // Set after the initializer, so the Remove button's visibility is applied to the
            // finished dialog. It defaults to shown.
            dlg.HasRemoveButton = hasRemoveButton;

            // A null dialog result, such as from closing the window, counts as cancel.
            bool result = dlg.ShowDialog() ?? false;
            if (result)
            {
                // The caller's string changes only on acceptance. On cancel it keeps its original
                // value.
                text = dlg.Text;
            }
            return result;
        }
    }
}

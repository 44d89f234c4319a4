using Morph.CSContracts.Util;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for TextDisplayDialog.xaml
    /// </summary>
    internal sealed partial class TextDisplayDialog : DialogWindow
    {
        #region Constructor -----------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="TextDisplayDialog" /> class.
        /// </summary>
        public TextDisplayDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.Init;
        }

        #endregion

        #region Setters & Getters -----------------------------------------

        /// <summary>
        /// Gets the displayed text.
        /// </summary>
        /// 
        /// <returns>The displayed text.</returns>
        public string GetText()
        {
            return this.pathBox.Text;
        }

        /// <summary>
        /// Sets the displayed text.
        /// </summary>
        /// 
        /// <param name="input">The displayed text.</param>
        public void SetText(string input)
        {
            this.pathBox.Text = input;
        }

        /// <summary>
        /// Checks if text will wrap.
        /// </summary>
        /// 
        /// <returns>If text will wrap.</returns>
        public bool GetWrapText()
        {
            // Any wrapping mode other than NoWrap counts as wrapping, so WrapWithOverflow also
            // gives true.
            return this.pathBox.TextWrapping != System.Windows.TextWrapping.NoWrap;
        }

        /// <summary>
        /// Sets if text should wrap.
        /// </summary>
        public void SetWrapText(bool wrap)
        {
            this.pathBox.TextWrapping = wrap ? System.Windows.TextWrapping.Wrap : System.Windows.TextWrapping.NoWrap;
        }

        #endregion

        #region Event Handlers -------------------------------------------

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Resizing with a grip and manual sizing keep long text inside the scrolling box at
            // the markup's size instead of growing the window.
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }

        private void Init(object sender, System.EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            // OK is disabled when there is no text, because its only job is to copy that text.
            // SetText must be called before the window loads for this check to see the text.
            this.okButton.IsEnabled = !string.IsNullOrEmpty(this.GetText());
        }

        private void CopyTextAndClose(object sender, RoutedEventArgs e)
        {
            // The copy and its notice are skipped for empty text, but the dialog still closes with
            // success.
            if (!string.IsNullOrEmpty(this.GetText()))
            {
                // The information message is shown only after the clipboard has been set, and the
                // dialog closes when the user dismisses it.
                Morph.Util.ClipboardHelper.Copy(this.GetText(), this);
                MessageService.ShowInformation(ResourceStrings.Lookup(1419682535), this);
            }

            this.DialogResult = true;
        }

        #endregion

        #region Misc ----------------------------------------------------

        /// <summary>
        /// Shows the text dialog.
        /// </summary>
        /// 
        /// <param name="message">The text to be displayed.</param>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="isTextWrap">If text should wrap.</param>
        /// <param name="owner">The parent window.</param>
        public static void ShowTextDialog(string message, string title, bool isTextWrap, Window owner)
        {
            TextDisplayDialog inputDialog = new TextDisplayDialog();

            inputDialog.SetText(message);
            inputDialog.Icon = Morph.Global.Icon;

            // With a null owner, no Owner is set, so CenterOwner has no window to center on.
            if (owner != null)
            {
                inputDialog.Owner = owner;
            }

            // An empty or null title falls back to the product name, so the dialog never has a
            // blank title.
            if (!string.IsNullOrEmpty(title))
            {
                inputDialog.Title = title;
            }
            else
            {
                inputDialog.Title = WpfUtil.GetApplicationProductName();
            }

            inputDialog.SetWrapText(isTextWrap);
            inputDialog.ShowDialog();
        }

        #endregion
    }
}

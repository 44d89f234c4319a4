/*
 * Shows a block of text in a resizable modal dialog and lets the user copy it to the clipboard.
 * The static ShowDialog sets the text, title, wrapping and owner before opening the window. On
 * load the copy button is enabled only when there is text. Clicking it copies the text, shows a
 * confirmation and closes the dialog.
 */
using System.Windows;


using Morph.Util;
using Morph.CSContracts;
using System;
using Views;

namespace Morph
{
    /// <summary>
    /// Interaction logic for CopyTextDialog.xaml
    /// </summary>
    internal partial class CopyTextDialog : DialogWindowBase
    {
        #region Constructors

        public CopyTextDialog() : base()
        {
            this.InitializeComponent();
        }

        #endregion

        #region ProtectedBaseWindowOverriddenProperties

        protected override bool HasMaximizeButton => true;

        #endregion

        #region ProtectedBaseWindowOverriddenMethods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Set after the base call so the window stays user-resizable and keeps its own size
            // instead of fitting its content.
            this.ResizeMode = ResizeMode.CanResize;
            this.SizeToContent = SizeToContent.Manual;
        }

        #endregion

        #region EventHandlers

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            this.btnCopy.IsEnabled = !string.IsNullOrEmpty(this.Text);
        }

        #endregion

        #region PublicProperties

        public string Text
        {
            get { return this.txtText.Text; }
            set { this.txtText.Text = value; }
        }

        public bool WrapText
        {
            get { return this.txtText.TextWrapping != TextWrapping.NoWrap; }
            // Any true value gives Wrap, and the getter counts every mode other than NoWrap as
            // wrapping.
            set { this.txtText.TextWrapping = (value == true) ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }

        #endregion

        #region eventHandlers

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.Text))
            {
                ClipboardHelper.Copy(this.Text, this);
                MessageDialogs.ShowInformation(LocalizeText(ResourceStrings.ResolveString(548595407)), this);
            }

            // Runs even when there is no text, so a click always closes the dialog with a true
            // result.
            this.DialogResult = true;
        }

        #endregion

        #region publicMethods

        public static void ShowDialog(string text, string title = null, bool wrapText = false, Window? owner = null)
        {
            var window = new CopyTextDialog() 
            {
                Text = text,
                Owner = owner,
                Title = (!string.IsNullOrEmpty(title)) ? title : AppUtil.GetApplicationProductName(),
                WrapText = wrapText,
            };

            window.ShowDialog();
        }

        #endregion
    }
}

/*
 * A modal dialog for editing a link's URL and label. The static ShowDialog copies the link into
 * the two text boxes and shows the window, then writes the trimmed values back only if the user
 * confirmed with OK. The Test button opens the current URL and is enabled only while the trimmed
 * URL is non-empty; this is rechecked on load and on every text change.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;

namespace Morph
{
    /// <summary>
    /// Interaction logic for LinkDialog.xaml
    /// </summary>
    internal partial class LinkDialog
    {
        public LinkDialog()
        {
            InitializeComponent();
        }

        #region WPF Events

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Lets the user resize the window by its grip, and Manual sizing keeps that size
            // instead of fitting the window to its content.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnActivated(System.EventArgs e)
        {
            // Focus goes to the URL box on every activation, not only the first, so returning to
            // the dialog puts the cursor back in it.
            this.txtUrl.Focus();
            base.OnActivated(e);
        }

        // window

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ApplyStyles<System.Windows.Controls.Button>(ResourceStrings.ResolveString(548643164), System.Array.Empty<string>());
            SetAvailabilityOfControls();
        }

        // txtUrl

        private void txtUrl_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        // btnTest

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            ProcessLauncher.OpenTarget(this.Url, this);
        }

        // btnOK

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true;
            // closing any other way leaves the result false.
            this.DialogResult = true;
        }

        #endregion

        #region properties

        public string Url
        {
            // Trimmed, so a URL of only spaces reads as empty, which disables Test and is stored
            // as an empty string.
            get => this.txtUrl.Text.Trim();
            set => this.txtUrl.Text = value;
        }

        public string Label
        {
            get => this.txtLabel.Text.Trim();
            set => this.txtLabel.Text = value;
        }

        #endregion

        #region public methods

        public static bool ShowDialog(Link link, Window owner = null)
        {
            LinkDialog dlg = new LinkDialog()
            {
                Url = link.Url,
                Label = link.Label,
                Owner = owner,
            };

            // A dialog closed without OK returns false here, so the link keeps its old values.
            bool result = dlg.ShowDialog().Value;
            if (result)
            {
                link.Url = dlg.Url;
                link.Label = dlg.Label;
            }

            return result;
        } 

        #endregion

        #region private methods

        private void SetAvailabilityOfControls()
        {
            // Uses the trimmed Url, so "  " gives an empty string and the Test button is disabled.
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.Url), this.btnTest);
        }

        #endregion
    }
}

/*
 * A modal window with two tabs, one for collected system information and one for the action log,
 * plus a button that copies the selected tab's text. On load, each text is filled inside its own
 * try block. A failure is logged, a formatted error message goes into the text box, and the
 * matching loaded flag is cleared. Because of those flags, GetSelectedText returns empty for a
 * failed tab, which disables copying of error text. The copy button's state is refreshed on load
 * and on every tab change.
 */
namespace Views {
    using System;
    internal sealed partial class OptionsService : LocalizedWindow {
        /// <summary>
        /// True only while systemInfoTextBox holds collected information rather than an error
        /// message; logLoaded plays the same role for the log tab.
        /// </summary>
        private bool systemInfoLoaded;
        private bool logLoaded;
        public OptionsService() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(OnLoaded);
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.Background = ((System.Windows.Media.Brush)(this.FindResource("dje_qWVBBBLT9N43N9NBVQWBN5WMD4AW5JQ7WHU2TT2PSBPJJQF2TT8UGT_ejd")));
        }
        /// <summary>
        /// Only the minimize button is removed, so maximizing is still possible.
        /// </summary>
        private void OnLoaded(object sender, System.EventArgs e) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            this.LoadSystemInfo();
            this.LoadLog();
            this.UpdateCopyButton();
        }
        private void OnTabSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.UpdateCopyButton();
        }
        private void LoadSystemInfo() {
            try {
                this.systemInfoTextBox.Text = SystemInfo.Collect();
                this.systemInfoLoaded = true;
            }
            catch (System.Exception e) {
                ActionLogger.LogError(e, "System.Text.RegularExpressions.Regex+CachedCodeEntryKey`2[System.String,System.String][]");
                // The exception message is passed as the format argument.
                this.systemInfoTextBox.Text = string.Format("System.Collections.Generic.Comparer`1[System.Text.RegularExpressions.Regex+CachedCodeEntryKey`2[System" +
                        ".String,System.String][]]", e.Message);
                this.systemInfoLoaded = false;
            }
        }
        private void LoadLog() {
            try {
                this.logTextBox.Text = ActionLogger.ReadLog();
                this.logLoaded = true;
            }
            catch (System.Exception e) {
                ActionLogger.LogError(e, "System.Text.RegularExpressions.Regex+CachedCodeEntryKey`2[System.String,System.String][]");
                this.logTextBox.Text = string.Format("System.Collections.Generic.Comparer`1[System.Text.RegularExpressions.Regex+CachedCodeEntryKey`2[System" +
                        ".String,System.String][]]", e.Message);
                this.logLoaded = false;
            }
        }
        private void UpdateCopyButton() {
            this.copyButton.IsEnabled = !(string.IsNullOrEmpty(this.GetSelectedText()));
        }
        private string GetSelectedText() {
            // Any tab other than systemInfoTab is treated as the log tab.
            if ((this.tabControl.SelectedItem == this.systemInfoTab)) {
                if ((this.systemInfoLoaded == false)) {
                    return string.Empty;
                }
                return this.systemInfoTextBox.Text;
            }
            if ((this.logLoaded == false)) {
                return string.Empty;
            }
            return this.logTextBox.Text;
        }
        private void OnCopyClick(object sender, System.Windows.RoutedEventArgs e) {
            // After copying, a confirmation message is shown with this window as its owner. The
            // window closes with a true result whether or not anything was copied.
            if ((string.IsNullOrEmpty(this.GetSelectedText()) == false)) {
                CellFormatter.CopyToClipboard(this.GetSelectedText());
                DialogService.ShowMessage("Jet OLEDB:NT ACLs\0", this);
            }
            this.DialogResult = new System.Nullable<bool>(true);
        }
        public static void ShowInfo(System.Windows.Window owner) {
            Views.OptionsService w = new Views.OptionsService();
            // The owner is set only when one is given; otherwise the window is shown without an
            // owner.
            if ((owner != null)) {
                w.Owner = owner;
            }
            w.ShowDialog();
        }
    }
}

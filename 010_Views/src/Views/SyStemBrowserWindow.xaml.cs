/*
 * Shows a modal dialog for choosing a path from a supplied file browser and returns the chosen
 * full path. PickFile stores the browser, the starting path and the message in fields, sets the
 * owner and title, and shows the dialog. On load, those fields decide whether the browser opens at
 * its default view or at the starting path. The select button saves the selected item's full path
 * and closes the dialog with a true result, which PickFile then returns.
 */
namespace Views {
    
    
    /// <summary>
    /// SyStemBrowserWindow
    /// </summary>
    internal sealed partial class FilePickerDialog : DialogWindowBase {
        private string selectedPath;

        private string messageText;

        private Morph.CSContracts.FileBrowser.FileBrowserBase sourceBrowser;

        public FilePickerDialog() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }

        public string GetSelectedPath() {
            return this.selectedPath;
        }

        public void SetSelectedPath(string e) {
            this.selectedPath = e;
        }

        public string GetMessageText() {
            return this.messageText;
        }

        public void SetMessageText(string e) {
            this.messageText = e;
        }

        public Morph.CSContracts.FileBrowser.FileBrowserBase GetSourceBrowser() {
            return this.sourceBrowser;
        }

        public void SetSourceBrowser(Morph.CSContracts.FileBrowser.FileBrowserBase e) {
            this.sourceBrowser = e;
        }

        /// <summary>
        /// With a starting path the load is awaited, so the message text is set only after that
        /// load finishes. Without a source browser nothing is loaded.
        /// </summary>
        private async void OnLoaded(object e, System.EventArgs v) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            this.FileBrowser.Focus();
            if ((this.GetSourceBrowser() != null)) {
                if (string.IsNullOrEmpty(this.GetSelectedPath())) {
                    this.FileBrowser.SetBrowser(this.GetSourceBrowser());
                }
                else {
                    await this.FileBrowser.LoadPathAsync(this.GetSourceBrowser(), this.GetSelectedPath());
                }
            }
            if ((string.IsNullOrEmpty(this.GetMessageText()) == false)) {
                this.MessageBlock.Text = this.GetMessageText();
            }
        }

        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.Background = ((System.Windows.Media.Brush)(this.FindResource(StringTable.GetString(-891087604))));
        }

        /// <summary>
        /// Logs the browser's exception with the action name and shows the user a message built
        /// from the lowercased action name and the exception's message, with this dialog as owner.
        /// </summary>
        private void OnBrowserError(object e, ErrorEventArgs v) {
            ActionLogger.LogError(v.GetException(), string.Format(StringTable.GetString(-891043425), v.GetActionName()));
            DialogService.ShowError(string.Format(StringTable.GetString(-891043439), v.GetActionName().ToLower(), v.GetException().Message), this);
        }

        /// <summary>
        /// Setting DialogResult to true closes the modal dialog. With no item selected, the stored
        /// path is cleared and the dialog stays open.
        /// </summary>
        private void OnSelectClick(object e, System.Windows.RoutedEventArgs v) {
            if ((this.FileBrowser.GetSelectedItem() != null)) {
                this.SetSelectedPath(this.FileBrowser.GetSelectedItem().FullPath);
                this.DialogResult = true;
            }
            else {
                this.SetSelectedPath(null);
            }
        }

        /// <summary>
        /// Show the file browser window.
        /// </summary>
        public static string PickFile(Morph.CSContracts.FileBrowser.FileBrowserBase e, string v, string @as, string by, System.Windows.Window @do) {
            // Parameters map as follows: e is the source browser, v the starting path, @as the
            // title, by the message and @do the owner window.
            FilePickerDialog @in = new FilePickerDialog();
            @in.SetSourceBrowser(e);
            @in.SetSelectedPath(v);
            @in.SetMessageText(by);
            // Without an owner, the dialog keeps its default startup position.
            if ((@do != null)) {
                @in.Owner = @do;
                @in.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            if ((string.IsNullOrEmpty(@as) == false)) {
                @in.Title = @as;
            }
            // Only the select button sets a true result, so closing the dialog any other way
            // returns null.
            if (@in.ShowDialog().Value) {
                return @in.GetSelectedPath();
            }
            else {
                return null;
            }
        }
    }
}

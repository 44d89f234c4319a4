/*
 * A modal window that lists a set of errors, opened through ShowErrors or through ShowError for a
 * single error. The array is stored with SetErrors before showing and is passed to the error list
 * on Loaded. Two handlers make the window follow the application: it hides while the app sits in
 * the tray or the session is locked, and it closes on request.
 */
namespace Views {
    using System;
    using System.Linq;
    
    internal sealed partial class ErrorReportService : LocalizedWindow {
        private Morph.CSContracts.Errors.Error[] errors;
        public ErrorReportService() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        public Morph.CSContracts.Errors.Error[] GetErrors() {
            return this.errors;
        }
        public void SetErrors(Morph.CSContracts.Errors.Error[] errors) {
            this.errors = errors;
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.Background = ((System.Windows.Media.Brush)(this.FindResource("dje_qWVBBBLT9N43N9NBVQWBN5WMD4AW5JQ7WHU2TT2PSBPJJQF2TT8UGT_ejd")));
        }
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            // The list is shown in reverse order, so the newest (last) error appears first; for
            // example, [a, b, c] is listed as c, b, a.
            this.errorList.ShowErrors(System.Linq.Enumerable.Reverse<Morph.CSContracts.Errors.Error>(GetErrors()));
        }
        /// <summary>
        /// The window hides when the app is minimized to the tray. Otherwise it hides only if the
        /// session is locked, and then it flags the session to restore on unlock. In any other case
        /// it stays visible.
        /// </summary>
        private void HideWithApplication(object sender, System.EventArgs e) {
            if (AppContext.GetTray().IsMinimizedToTray()) {
                this.Hide();
            }
            else {
                if (AppContext.GetSession().IsLocked()) {
                    this.Hide();
                    AppContext.GetSession().SetRestoreOnUnlock(true);
                }
            }
        }
        private void CloseWithApplication(object sender, System.EventArgs e) {
            this.Close();
        }
        private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        public static void ShowErrors(Morph.CSContracts.Errors.Error[] errors, string title) {
            ErrorReportService dialog = new ErrorReportService();
            dialog.SetErrors(errors);
            ErrorReportService window = dialog;
            // A null or empty title keeps the window's default title.
            if ((string.IsNullOrEmpty(title) == false)) {
                window.Title = title;
            }
            window.ShowDialog();
        }
        public static void ShowError(Morph.CSContracts.Errors.Error error) {
            // A single error is wrapped in a one-element array and shown under a fixed title
            // string.
            ErrorReportService.ShowErrors(new Morph.CSContracts.Errors.Error[] {
                        error}, "Windows-1252");
        }
    }
}

/*
 * Shows a preview file from the videos folder under the executable folder in an embedded WebView2
 * browser, and reports when the user chooses to open the selected action. When the control is
 * loaded it first checks that WebView2 is available, creates the browser core and turns off its
 * default context menus, and only then navigates. PreviewFileName and the selected item therefore
 * need to be set before loading, because navigation happens only in the load handler. The open
 * button shows a tip for the selected item and then raises ActionCompleted for the host.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for WebView2.xaml
    /// </summary>
    internal sealed partial class WebPreviewControl : UserControl
    {
        private ActionItem selectedItem;
        
        /// <summary>
        /// Starts empty, which makes the combined path the videos folder itself; File.Exists is
        /// false for a folder, so a blank page is shown.
        /// </summary>
        private String previewFileName = String.Empty;

        // --------------------------------------------------------------

        public WebPreviewControl()
        {
            InitializeComponent();
        }

        //------------------------------------------------------------------------------------------------

        public String PreviewFileName
        {
            get { return previewFileName; }
            set { previewFileName = value; }
        }

        //------------------------------------------------------------------------------------------------

        public ActionItem GetSelectedItem()
        {
            return selectedItem;
        }

        //------------------------------------------------------------------------------------------------

        public void SetSelectedItem(ActionItem item)
        {
            selectedItem = item;
        }

        //------------------------------------------------------------------------------------------------

        private async void OnWebView2Viewer_Loaded(Object eventSender, RoutedEventArgs eventArgs)
        {
            // Navigation is skipped when initialization reports false, leaving the browser without
            // any content.
            if (await Initialize())
            {
                await NavigateToPreview();
            }
        }

        //------------------------------------------------------------------------------------------------

        private void OnOpenClick(Object eventSender, RoutedEventArgs eventArgs)
        {
            QuickTutorialManager.TryShowTip(GetSelectedItem(), Window.GetWindow(this));
            // The tip is shown first, then listeners of ActionCompleted are notified.
            OnActionCompleted(EventArgs.Empty);
        }

        //------------------------------------------------------------------------------------------------

        // https://learn.microsoft.com/en-us/microsoft-edge/webview2/how-to/wpf-wf#ensure-webview2-is-available-before-calling-the-webview2-control-apis
        private async Task<bool> Initialize()
        {
            if (!WindowHelper.IsWebView2Available())
            {
                return false;
            }

            // CoreWebView2 stays null until this completes, so its settings can only be changed
            // afterwards; passing null uses the default browser environment.
            await PreviewWebView.EnsureCoreWebView2Async(null);

            PreviewWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

            return true;
        }

        //------------------------------------------------------------------------------------------------

        private async Task NavigateToPreview()
        {
            String filePath = Path.Combine(Morph.Global.ExeFolderPath, Morph.CSContracts.Constants.VIDEOS_FOLDER_NAME, PreviewFileName);

            if (File.Exists(filePath))
            {
                PreviewWebView.CoreWebView2.Navigate("file://" + filePath);
            }
            else
            {
                // Clears any earlier content when the file is missing.
                PreviewWebView.CoreWebView2.NavigateToString(String.Empty);
            }
        }

        //------------------------------------------------------------------------------------------------

        public event EventHandler ActionCompleted;

        //------------------------------------------------------------------------------------------------

        protected void OnActionCompleted(EventArgs ea)
        {
            ActionCompleted?.Invoke(this, ea);
        }
    }
}

/*
 * Shows a modal, resizable window with two tabs: a generated diagnostics report and the text of
 * the current log file. Both texts are loaded once when the window loads. If either load fails,
 * the error is logged and its message is shown in place of the text, and a flag marks that text
 * invalid. The Text property returns the selected tab's text, or empty when that text is invalid,
 * so the copy button is enabled only when the visible tab holds valid text. Copying puts the text
 * on the clipboard, confirms it and closes the dialog.
 */
namespace Morph.Diagnostics
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using CSContracts.Logging;
    using Util;
    using Views;

    internal partial class DiagnosticsDialog : DialogWindowBase
    {
        /// <summary>
        /// Maximizing is allowed because the window is switched to manual, resizable sizing in
        /// OnInitialized.
        /// </summary>
        protected override bool HasMaximizeButton => true;

        /// <summary>
        /// Both flags are false until their loader succeeds, and a false flag keeps error text from
        /// being copied.
        /// </summary>
        private bool _isDiagnosticsInformationValid;
        private bool _isDebugLogValid;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DiagnosticsDialog" /> class.
        /// </summary>
        public DiagnosticsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Handles the Initialized event, when protected virtual method <see cref="Window.OnInitialized" /> is called.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Applied after the base initialization has run, so the window can be resized freely
            // rather than sized to its content.
            ResizeMode = ResizeMode.CanResize;
            SizeToContent = SizeToContent.Manual;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both loaders must run before SetAvailabilityOfControls, because it reads the
            // validity flags they set.
            ShowDiagnosticsInformation();
            ShowDebugLog();
            SetAvailabilityOfControls();
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ShowDiagnosticsInformation()
        {
            try
            {
                txtDiagnostics.Text = DiagnosticsReport.BuildDiagnosticsReport();
                _isDiagnosticsInformationValid = true;
            }
            catch (Exception ex)
            {
                Loggers.Ui.Error(ex, "Error creating diagnostic report”.");
                // The error is still shown to the user, but the flag set below makes Text return
                // empty, so the copy button stays disabled.
                txtDiagnostics.Text = "Error creating diagnostic report: " + ex.Message;
                _isDiagnosticsInformationValid = false;
            }
        }

        private void ShowDebugLog()
        {
            try
            {
                txtDebugLog.Text = LogHelpers.ReadCurrentLogFile();
                _isDebugLogValid = true;
            }
            catch (Exception ex)
            {
                Loggers.Ui.Error(ex, "Error reading the debug log.");
                txtDebugLog.Text = "Error creating diagnostic report: " + ex.Message;
                _isDebugLogValid = false;
            }
        }

        private void SetAvailabilityOfControls()
        {
            btnCopy.IsEnabled = !string.IsNullOrEmpty(Text);
        }

        private string Text
        {
            get
            {
                // Any tab other than the diagnostics tab is treated as the debug log tab.
                if (!ReferenceEquals(tabControl.SelectedItem, tbiDiagnostics))
                    return _isDebugLogValid ? txtDebugLog.Text : string.Empty;
                
                return _isDiagnosticsInformationValid ? txtDiagnostics.Text : string.Empty;
            }
        }

        // ***************************************************************
        // Event handling
        // ***************************************************************

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                ClipboardHelper.Copy(Text, this);
                MessageDialogs.ShowInformation("The text has been copied to the clipboard.", this);
            }

            // The dialog closes with a true result whether or not anything was copied.
            DialogResult = true;
        }

        // ***************************************************************
        // Show Modal Dialog Box
        // ***************************************************************

        /// <summary>
        ///     Shows the modal dialog box.
        /// </summary>
        public static void ShowDiagnosticsDialog(Window? owner = null)
        {
            // With a null owner the dialog opens without an owner window.
            var dialog = new DiagnosticsDialog { Owner = owner };
            dialog.ShowDialog();
        }
    }
}

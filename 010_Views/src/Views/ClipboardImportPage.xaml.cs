/*
 * A user control that turns text on the clipboard into a dataset. When it loads it subscribes to
 * the main window's clipboard notifications, and Dispose removes that subscription. Each clipboard
 * change enables or disables the import controls and then raises StateChanged. On import, the
 * header, separator and decimal options are read on the UI thread, the text is parsed on a
 * background task, and the result is passed on through DatasetImported.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;

namespace Views
{
    internal sealed partial class ClipboardImportPage : UserControl, IDisposable
    {
        /// <summary>
        /// Raised after the controls are refreshed, both on load and on every clipboard change, so
        /// a host can re-read this page's state.
        /// </summary>
        public event EventHandler StateChanged;
        /// <summary>
        /// Raised only after a parse succeeds; empty clipboard text or an exception produces no
        /// event.
        /// </summary>
        public event ItemEventHandler2<Dataset> DatasetImported;

        public ClipboardImportPage ()
            {
            InitializeComponent ();

            decimalSeparatorBox.Initialize (DecimalSeparator.None);

            textSeparatorBox.Initialize<TextSeparatorType> (TextSeparatorType.NoSeparator,
                TextSeparatorType.Tab, TextSeparatorType.Comma);

            // The initial refresh makes the controls match the clipboard before any change
            // notification arrives; the subscription made here is the one Dispose removes.
            Loaded += delegate
                {
                AppContext.GetMainWindow ().GetClipboard ().ClipboardChanged += CoreClipboard_ClipboardChanged;
                ReinitializeDisplayedControls ();
                RaiseStateChanged (EventArgs.Empty);
                };
            }

        /// <summary>
        /// An async void handler, so every failure is caught here instead of escaping to the
        /// dispatcher.
        /// </summary>
        private async void ImportButton_Click (object piSource, RoutedEventArgs pRoutedEventArgs)
        {
            try
                {
                Mouse.OverrideCursor = Cursors.Wait;
                // The clipboard is read on the UI thread, before Task.Run, because WPF clipboard
                // access needs an STA thread.
                var clipTextInput = Clipboard.GetText ();

                if (!string.IsNullOrEmpty(clipTextInput))
                    {
                    // The options are copied into locals on the UI thread, since the background
                    // lambda must not touch WPF controls.
                    var localAssumeLabels = headerCheckBox.IsChecked.Value;
                    var localDecimalSeparator = DecimalSeparatorComboBox;
                    var localFieldSeparatorType = FieldSeparatorTextBox;

                    BusyIndicator.Show ("Pasting...", 500);
                    // Parsing runs on the thread pool; the await resumes on the UI thread, so Hide
                    // and the event below run there.
                    var ds = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(clipTextInput,
                        localAssumeLabels, localFieldSeparatorType, localDecimalSeparator));

                    BusyIndicator.Hide();
                    ImportDataset(ds);
                    }
                // This is also reached when the clipboard text is empty, in which case nothing is
                // imported.
                Mouse.OverrideCursor = null;                
                }
            catch (Exception ex)
                {
                // Reading the clipboard or parsing may fail; the cursor and busy indicator are
                // reset before the error is logged and shown.
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide ();
                ActionLogger.LogError (ex, "Error on paste");
                DialogService.ShowError (string.Format ("Error on paste: {0}", ex.Message), null);
                }
            }

        private void CoreClipboard_ClipboardChanged (object sender, EventArgs e)
            {
            ReinitializeDisplayedControls ();
            RaiseStateChanged (EventArgs.Empty);
            }

        private void ReinitializeDisplayedControls ()
            {
            // The empty notice is visible exactly when the import controls are disabled.
            var textAvailable = AppContext.GetEnvironment ().ClipboardCanContainText ();
            WpfUtil.SetVisibility (!textAvailable, emptyNotice);
            WpfUtil.EnableControls (textAvailable, importButton, headerCheckBox,
                textSeparatorBox, decimalSeparatorBox);
            }

        public void Dispose () => AppContext.GetMainWindow ().GetClipboard ().ClipboardChanged -= CoreClipboard_ClipboardChanged;

        /// <summary>
        /// A new TextSeparator is built from the current selection on every read.
        /// </summary>
        private TextSeparator FieldSeparatorTextBox => new TextSeparator (FieldSeparatorType);

        private TextSeparatorType FieldSeparatorType => textSeparatorBox.SelectedEnumValue<TextSeparatorType> ();

        private DecimalSeparator DecimalSeparatorComboBox =>
            decimalSeparatorBox.SelectedEnumValue<DecimalSeparator> ();

        private void RaiseStateChanged (EventArgs e)
            {
            StateChanged?.Invoke (this, e);
            }

        private void RaiseDatasetImported (ItemEventArgs<Dataset> e)
            {
            DatasetImported?.Invoke (this, e);
            }

        private void ImportDataset(Dataset ds)
            {
            RaiseDatasetImported(new ItemEventArgs<Dataset>(ds));
            }
        }
}

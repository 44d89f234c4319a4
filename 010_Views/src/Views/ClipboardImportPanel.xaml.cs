/*
 * A WPF panel that turns text on the clipboard into a dataset. The constructor fills the three
 * separator selectors and then tries to detect parsing options from the clipboard text that is
 * already there. While the panel is loaded, it listens to the clipboard monitor, so each clipboard
 * change re-enables or disables the controls and runs detection again. TryLoadClipboardAsync reads
 * the chosen options and checks the separators. It then parses the text on a background task,
 * using the legacy or the newer driver depending on a feature flag, and adds any resulting dataset
 * to the work area as a sandbox.
 */
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Morph.DataDrivers.Text;
using Morph.DataDrivers.Util;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using static Morph.Global;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using Morph.Engine;
using Morph.Wpf.Common.Services;
using System.Threading.Tasks;

namespace Views
{
    internal sealed partial class ClipboardImportPanel : NotifyingUserControl
    {
        public ClipboardImportPanel()
        {
            this.InitializeComponent();

            // Space and Custom are left out of the text separator choices, and the same exclusion
            // is passed again when detection sets a selection.
            TextSeparatorSelector.SetEnumOptionsExcept(new[] { TextSeparatorType.Space, TextSeparatorType.Custom });
            DecimalSeparatorSelector.SetEnumOptions(Configuration.Preferences.DecimalSeparators());
            ThousandSeparatorSelector.SetEnumOptions(ThousandSeparator.Default);
            // Detection runs here once, so the selectors match the clipboard text present when the
            // panel is built; later clipboard changes only arrive while the panel is loaded.
            UpdateDetectedOptionsBasedOnClipboardContent();
        }

        void ClipboardMonitor_ClipboardChanged(object sender, EventArgs e) => UpdateDetectedOptions();

        /// <summary>
        /// The handler is added on load and removed on unload, so the shared monitor instance does
        /// not keep calling into this panel after it is unloaded.
        /// </summary>
        public override void OnLoaded() => ClipboardMonitor.Instance.ClipboardChanged += ClipboardMonitor_ClipboardChanged;

        public override void OnUnloaded() => ClipboardMonitor.Instance.ClipboardChanged -= ClipboardMonitor_ClipboardChanged;

        public async Task<bool> TryLoadClipboardAsync()
        {
            // The error does not end the method: control still reaches AcquireDatasetAsync, which
            // returns null for empty text, so the result is then false.
            if (!WpfUtil.ClipboardContainsText())
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548667117), this);

            var dataset = await AcquireDatasetAsync();

            if (dataset != null)
            {
                // Only a non-null dataset reaches the work area; true tells the caller that
                // something was imported.
                WorkArea.AddSandbox(dataset, null, string.Empty);
                return true;
            }
            return false;
        }

        void UpdateDetectedOptions()
        {
            var hasText = WpfUtil.ClipboardContainsText();

            // The notice is visible exactly when there is no text, and in that case the four
            // option controls are disabled.
            WpfUtil.SetVisibility(!hasText, NoTextNotice);

            WpfUtil.EnableControls(hasText, HeaderToggle, TextSeparatorSelector, DecimalSeparatorSelector, ThousandSeparatorSelector);

            UpdateDetectedOptionsBasedOnClipboardContent();
        }

        void UpdateDetectedOptionsBasedOnClipboardContent()
        {
            if(!WpfUtil.ClipboardContainsText())
                return;

            DefaultDelimitedParserArgs options = default;

            // The current selections are passed in as the starting options; if detection fails,
            // the selectors and the header toggle keep their values.
            if(!DataDriversUtil.TryDetectParsingOptionsForString(Clipboard.GetText(), GetSelectedTextSeparatorType(), GetSelectedDecimalSeparator(), GetSelectedThousandSeparator(), TextSeparator.GetDefaultSingleCharSeparators(), out options))
                return;

            TextSeparatorSelector.SetEnumOptionsWithSelection(options.Delimiter, new[] { TextSeparatorType.Space, TextSeparatorType.Custom });
            DecimalSeparatorSelector.SetEnumOptions(options.DecimalSeparator);
            ThousandSeparatorSelector.SetEnumOptions(options.GroupSeparator);
            // Checked means the columns have no header row, and AcquireDatasetAsync reads the
            // toggle back with that same meaning.
            HeaderToggle.IsChecked = options.ColumnsDontHaveHeaders;
        }

        async Task<Dataset> AcquireDatasetAsync()
        {
            try
            {
                var clipboardContent = Clipboard.GetText();
                if (string.IsNullOrEmpty(clipboardContent))
                    return null;

                var columnsDontHaveHeaders = HeaderToggle.IsChecked.Value;
                var decimalSeparator = GetSelectedDecimalSeparator();
                var thousandSeparator = GetSelectedThousandSeparator();
                var textSeparator = GetClipboardTextSeparator();

                // A failed check returns before the wait cursor is set; the finally block still
                // clears the cursor and hides the status.
                if (!ValidationHelper.ValidateSeparators(decimalSeparator, thousandSeparator, DecimalSeparatorSelector))
                    return null;

                Mouse.OverrideCursor = Cursors.Wait;
                // The status is scheduled with a delay of 50 over RootGrid, so a quick parse can
                // finish before it ever appears.
                ShowStatus(string.Empty);

                // Every option was already copied into locals on the UI thread, because the lambda
                // runs on the thread pool, where WPF controls can't be read. The feature flag is
                // read when the task runs.
                var dataset = await Task.Run(() =>
                    Morph.Engine.FeatureFlags.UseLegacyCsvParser
                    ? ClipboardTextImportDriver.ParseDataset(clipboardContent, columnsDontHaveHeaders, textSeparator, decimalSeparator, thousandSeparator)
                    : NewClipboardTextImportDriver.ParseDataset(clipboardContent, columnsDontHaveHeaders, textSeparator, decimalSeparator, thousandSeparator));

                HideStatus();

                return dataset;
            }
            catch (Exception ex)
            {
                // Any exception, including a parse failure, is reported here, and the method then
                // falls through to return null.
                OnErrorRaised(ex, null);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                HideStatus();
            }
            return null;
        }

        TextSeparator GetClipboardTextSeparator() => new(GetSelectedTextSeparatorType());

        // The options chosen on the panel's three separator groups.
        TextSeparatorType GetSelectedTextSeparatorType() => TextSeparatorSelector.GetSelectedEnum<TextSeparatorType>();

        DecimalSeparator GetSelectedDecimalSeparator() => DecimalSeparatorSelector.GetSelectedEnum<DecimalSeparator>();

        ThousandSeparator GetSelectedThousandSeparator() => ThousandSeparatorSelector.GetSelectedEnum<ThousandSeparator>();

        public override string GetDescription() => ResourceStrings.ResolveString(548667011);

        void ShowStatus(string message) => StatusMessage.ShowAfterDelay(message, 50, new UIElement[] { RootGrid }, null);

        void HideStatus() => StatusMessage.Hide(false);
    }
}

/*
 * Shows a preview of a delimited text file, both as raw text and as a parsed dataset in a grid.
 * LoadDelimitedPreview checks its inputs in order and reports the first failure through
 * ShowMessage instead of loading. The checks are a resolvable first file, a top skip count that
 * resolves to an integer, a separator that differs from the decimal separator, and a separator
 * that passes its own validation. Exceptions raised while loading are also shown as a message,
 * after a resource text prefix.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ActionPanels
{
    /// <summary>
    /// Interaction logic for DelimitedTextPreviewControl.xaml
    /// </summary>
    internal sealed partial class DelimitedTextPreviewControl : System.Windows.Controls.UserControl
    {
        #region Constructors

        public DelimitedTextPreviewControl()
        {
            this.InitializeComponent();
        }

        #endregion


        #region Methods 

        public void ShowMessage(string txt)
        {
            this.PreviewTextBox.Text = txt;
            this.PreviewGrid.sjv();
        }

        public void LoadDelimitedPreview(Project proj, ParameterCollection pc, InputFileDefinition fInfo, TextSeparator ts, DecimalSeparator deSep, TextEncoding enc, int? previewLineCount, TypifiedNumber nrOfSkippedLinesTop, TypifiedNumber nrOfSkippedLinesBottom, bool processHeader, bool trimValues, bool skipEmpty, bool keepOriginalNames, bool handleQualifiers, List<string> moreInvalidCharacters)
        {
            this.UpdateLayout();
            try
            {
                var path = fInfo.GetFirstFile(proj, pc);
                // When no path resolves, the message differs depending on whether the definition
                // reports any files; prefixing string.Empty turns the resource value into a
                // string.
                if (string.IsNullOrEmpty(path)) { if (fInfo.HasFiles(proj, pc)) { this.ShowMessage(string.Empty + ResourceStrings.be9); } else { this.ShowMessage(string.Empty + ResourceStrings.be8); }; return; }
                var skippedLinesTop = nrOfSkippedLinesTop.GetIntValue(pc);
                // The top skip count must resolve from the parameters; the bottom count may stay
                // null and is passed on as it is.
                if (skippedLinesTop == null) { this.ShowMessage(string.Empty + ResourceStrings.be7); return; }
                // The separators are compared by their text, so a comma separator with a comma
                // decimal separator is rejected, because values would be ambiguous.
                if (ts.ToString() == TextUtil.DecimalSeparatorToString(deSep))
                {
                    this.ShowMessage(string.Empty + ResourceStrings.bel); return;
                }
                var val = ts.Validate();
                if (!string.IsNullOrEmpty(val))
                {
                    this.ShowMessage(val); return;
                }

                var skippedLinesBottom = nrOfSkippedLinesBottom.GetIntValue(pc);
                var options = new DelimitedTextImportDriverOptions(ts, deSep, enc, skippedLinesTop.Value, skippedLinesBottom, processHeader, trimValues, keepOriginalNames, handleQualifiers, skipEmpty, moreInvalidCharacters);
                // CancellationToken.None means this preview load cannot be cancelled.
                var driver = new DelimitedTextImportDriver(path, options, CancellationToken.None);
                var txt = driver.LoadPreview();
                this.PreviewTextBox.Text = txt;
                // The dataset comes from a second call on the same driver, after the raw text
                // preview.
                this.PreviewGrid.skq(driver.LoadPreviewDataset());
                this.PreviewGrid.sju();
            }
            catch (Exception e)
            {
                this.ShowMessage(string.Empty + ResourceStrings.bem + e.Message);
            }
        }

        #endregion
    }
}

/*
 * Edits three options of an ImportDelimitedTextTransformation (show parsing errors, ignore quoting
 * and maximum line count) through two check boxes and a number box. LoadSettings copies the
 * transformation's values into the controls, IsValid checks the max-lines box, and SaveSettings
 * writes the control values back. ReportChanges compares the controls with the not-yet-saved
 * transformation, so it must run before SaveSettings; afterwards every pair matches and nothing is
 * reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using System.Linq;

namespace Views
{
    /// <summary>
    /// Interaction logic for ImportDelimitedTextDialog.xaml
    /// </summary>
    internal sealed partial class DelimitedTextOptionsDialog : DialogContent
    {
        /// <summary>
        /// The cast goes through object, so if dkn returns anything other than an
        /// ImportDelimitedTextTransformation, each call throws InvalidCastException.
        /// </summary>
        public ImportDelimitedTextTransformation GetTransformation() => (ImportDelimitedTextTransformation)(object)dkn();

        public override void LoadSettings()
        {
            SetParsingErrors(GetTransformation().ShowParsingErrors);
            SetIgnoreQuoting(GetTransformation().IgnoreQuoting);
            SetMaxLines(GetTransformation().MaxLines.Clone());
        }

        public override bool IsValid()
        {
            // Validation fails only when BindAction on the max-lines box returns false; the two
            // check-box options need no check.
            if (!MaxLinesBox.BindAction(ResourceStrings.Lookup(1419704216), null))
                return false;

            return true;
        }

        public override void SaveSettings()
        {
            GetTransformation().ShowParsingErrors = GetParsingErrors();
            GetTransformation().IgnoreQuoting = GetIgnoreQuoting();
            GetTransformation().MaxLines = GetMaxLines();
        }

        public override void SetInitialFocus()
        {
            ParsingErrorsBox.Focus();
        }

        public override void ReportChanges(PropertyChangeList l)
        {
            // Each option that differs adds one line, giving the new value first and then the old
            // one.
            if (GetParsingErrors() != GetTransformation().ShowParsingErrors)
                l.agj("> Set 'Show parsing errors' to {0} (was {1} before)", GetParsingErrors(), GetTransformation().ShowParsingErrors);
            if (GetIgnoreQuoting() != GetTransformation().IgnoreQuoting)
                l.agj("> Set 'Ignore quoting' to {0} (was {1} before)", GetIgnoreQuoting(), GetTransformation().IgnoreQuoting);
            if (!GetMaxLines().Equals(GetTransformation().MaxLines))
                l.agj("> Set 'Maximum number of lines' to {0} (was {1} before)", GetMaxLines(), GetTransformation().MaxLines);
        }

        public override Size DialogSize
        {
            // The dialog has a fixed size of 500 by 190 in WPF device-independent units.
            get { return new Size(500d, 190d); }
        }

        public bool GetParsingErrors()
        {
            // IsChecked is a nullable bool, so reading Value throws InvalidOperationException if
            // the box is in its indeterminate state.
            return ParsingErrorsBox.IsChecked.Value;
        }

        public void SetParsingErrors(bool value)
        {
            ParsingErrorsBox.IsChecked = value;
        }

        public bool GetIgnoreQuoting()
        {
            return IgnoreQuotingBox.IsChecked.Value;
        }

        public void SetIgnoreQuoting(bool value)
        {
            IgnoreQuotingBox.IsChecked = value;
        }
        
        public TypifiedNumber GetMaxLines()
        {
            return MaxLinesBox.TypifiedNumber;
        }

        public void SetMaxLines(TypifiedNumber value)
        {
            MaxLinesBox.TypifiedNumber = value;
        }

        public DelimitedTextOptionsDialog() { InitializeComponent(); }
    }
}

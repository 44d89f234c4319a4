/*
 * Modal dialog that asks for decimal and thousand separators, a use-separator flag and a choice.
 * It keeps its paste button enabled only while the clipboard holds text. The clipboard
 * subscription made in the constructor is removed in OnClosed. ShowNumberFormatDialog is the
 * intended entry point: it creates and seeds the dialog, shows it, and copies the results back
 * only when the user confirms.
 */
using System;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Services;

namespace Editors
{
    internal sealed partial class NumberFormatDialog : DialogWindowBase
    {
        /// <summary>
        /// May be null; every subscribe and unsubscribe checks for that.
        /// </summary>
        private ClipboardMonitor clipboardMonitor;

        /// <summary>
        /// The decimal separator comes from the caller, while the thousand separator always starts
        /// at its default value.
        /// </summary>
        public NumberFormatDialog(ClipboardMonitor clipboardMonitor, DecimalSeparator decimalSeparator = default(DecimalSeparator))
        {
            this.InitializeComponent();
            this.decimalSeparatorBox.Initialize<DecimalSeparator>(decimalSeparator, null);
            this.thousandSeparatorBox.Initialize<ThousandSeparator>(default(ThousandSeparator), null);
            this.clipboardMonitor = clipboardMonitor;
            if (this.clipboardMonitor != null)
                this.clipboardMonitor.ClipboardChanged += new EventHandler(this.OnClipboardChanged);
            // Sets the paste button for the clipboard as it is now, before any change event
            // arrives.
            this.UpdatePasteButton();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribes so the monitor's event no longer holds a reference to the closed
            // dialog.
            if (this.clipboardMonitor != null)
                this.clipboardMonitor.ClipboardChanged -= new EventHandler(this.OnClipboardChanged);
            base.OnClosed(e);
        }

        private void UpdatePasteButton()
        {
            WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), this.pasteButton);
        }

        private void OnClipboardChanged(object sender, EventArgs e)
        {
            this.UpdatePasteButton();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // If the separator check fails, the dialog stays open. Setting DialogResult to true
            // closes it and makes ShowDialog return true.
            if (!ValidationHelper.ValidateSeparators(this.GetDecimalSeparator(), this.GetThousandSeparator(), this.decimalSeparatorBox))
                return;
            this.DialogResult = new bool?(true);
        }

        public bool GetUseSeparator()
        {
            return this.useSeparatorCheckBox.IsChecked.Value;
        }

        public void SetUseSeparator(bool useSeparator)
        {
            this.useSeparatorCheckBox.IsChecked = new bool?(useSeparator);
        }

        public DecimalSeparator GetDecimalSeparator()
        {
            return this.decimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
        }

        private ThousandSeparator GetThousandSeparator()
        {
            return this.thousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
        }

        public bool IsFirstChoiceSelected()
        {
            // An empty selection (index -1) counts as not the first choice.
            return this.choiceBox.SelectedIndex == 0;
        }

        public static bool ShowNumberFormatDialog(ref DecimalSeparator decimalSeparator, out ThousandSeparator thousandSeparator, ref bool useSeparator, out bool firstChoice, ClipboardMonitor clipboardMonitor, Window owner)
        {
            // The out values get defaults before showing. On cancel the call returns false with a
            // default thousand separator and firstChoice false, while both ref arguments keep the
            // caller's values.
            thousandSeparator = default(ThousandSeparator);
            firstChoice = false;
            NumberFormatDialog dialog = new NumberFormatDialog(clipboardMonitor, decimalSeparator)
            {
                Owner = owner
            };
            dialog.SetUseSeparator(useSeparator);
            // ShowDialog returns a bool?; both false and null count as cancel.
            if (dialog.ShowDialog() != true)
                return false;
            useSeparator = dialog.GetUseSeparator();
            decimalSeparator = dialog.GetDecimalSeparator();
            thousandSeparator = dialog.GetThousandSeparator();
            firstChoice = dialog.IsFirstChoiceSelected();
            return true;
        }
    }
}

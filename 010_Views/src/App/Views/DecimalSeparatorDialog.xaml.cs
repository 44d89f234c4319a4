#nullable disable
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Engine;
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Services;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for DecimalSeparatorDialog.xaml
    /// </summary>
    internal sealed partial class DecimalSeparatorDialog : DialogWindowBase
    {
        /// <summary>
        /// Null when no monitor is passed; the subscribe and unsubscribe steps both check for this.
        /// </summary>
        private ClipboardMonitor clipboardMonitor;

        /// <summary>
        /// Instantiates a new dialog.
        /// </summary>
        public DecimalSeparatorDialog(ClipboardMonitor clipMon, DecimalSeparator decimalSeparator = default)
        {
            InitializeComponent();
            this.DecimalSeparatorCombo.Initialize<DecimalSeparator>(decimalSeparator);
            this.ThousandSeparatorCombo.Initialize<ThousandSeparator>(default);
            this.clipboardMonitor = clipMon;
            // Keeps the paste button in step with the clipboard while the dialog is open. OnClosed
            // must remove this handler, or the monitor keeps the closed dialog alive and keeps
            // calling into it.
            if (this.clipboardMonitor is not null)
            {
                this.clipboardMonitor.ClipboardChanged += this.ClipboardMonitorClipboardChanged;
            }
            // Sets the starting state, since the handler runs only when the clipboard changes
            // later.
            this.UpdateClipboardPasteButtonEnabledState();
        }

        /// <inheridoc />
        protected override void OnClosed(EventArgs e)
        {
            if (this.clipboardMonitor is not null)
            {
                this.clipboardMonitor.ClipboardChanged -= this.ClipboardMonitorClipboardChanged;
            }

            base.OnClosed(e);
        }

        void UpdateClipboardPasteButtonEnabledState()
          => WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), this.PasteControl);

        void ClipboardMonitorClipboardChanged(object sender, EventArgs e) => this.UpdateClipboardPasteButtonEnabledState();

        void HandleOk(object sender, RoutedEventArgs e)
        {
            // An invalid pair of separators leaves DialogResult unset, so the dialog stays open.
            if (!ValidationHelper.IsValid(this.GetDecimalSeparator(), this.GetThousandSeparator(), this.DecimalSeparatorCombo))
            {
                return;
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Gets whether the option check box is checked.
        /// </summary>
        public bool GetOptionChecked()
        {
            // IsChecked is nullable; .Value throws if the check box is in its indeterminate (null)
            // state.
            return this.OptionCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Sets whether the option check box is checked.
        /// </summary>
        public void SetOptionChecked(bool value)
        {
            this.OptionCheckBox.IsChecked = value;
        }

        /// <summary>
        /// Gets the selected decimal separator.
        /// </summary>
        public DecimalSeparator GetDecimalSeparator()
          => this.DecimalSeparatorCombo.SelectedEnumValue<DecimalSeparator>();

        ThousandSeparator GetThousandSeparator()
          => this.ThousandSeparatorCombo.SelectedEnumValue<ThousandSeparator>();

        /// <summary>
        /// Gets whether the first source is selected.
        /// </summary>
        public bool IsFirstSourceSelected() => this.SourceSelector.SelectedIndex == 0;

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="decimalSeparator">The decimal separator.</param>
        /// <param name="thousandsSeparator">Receives the selected thousand separator.</param>
        /// <param name="optionChecked">Whether the option check box is checked.</param>
        /// <param name="firstSourceSelected">Receives whether the first source is selected.</param>
        /// <param name="clipMon">The clipboard monitor.</param>
        /// <param name="owner">The optional owner window.</param>
        /// <returns>Whether the dialog was closed with OK.</returns>
        public static bool ShowSettingsDialog(ref DecimalSeparator decimalSeparator, out ThousandSeparator thousandsSeparator, ref bool optionChecked, out bool firstSourceSelected, ClipboardMonitor clipMon, Window owner)
        {
            bool dialogResult = true;
            // The out values are assigned up front because the cancel path must assign them too.
            thousandsSeparator = default;
            firstSourceSelected = false;
            DecimalSeparatorDialog dialog = new DecimalSeparatorDialog(clipMon, decimalSeparator);
            dialog.SetOptionChecked(optionChecked);
            dialog.Owner = owner;
            // ShowDialog returns bool?, so both false and null take the cancel branch, which
            // leaves the ref arguments unchanged.
            if (dialog.ShowDialog() == dialogResult)
            {
                optionChecked = dialog.GetOptionChecked();
                decimalSeparator = dialog.GetDecimalSeparator();
                thousandsSeparator = dialog.GetThousandSeparator();
                firstSourceSelected = dialog.IsFirstSourceSelected();
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

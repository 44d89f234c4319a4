/*
 * Shows a modal dialog that asks how clipboard text should be pasted into a list: field separator,
 * decimal and thousand separators, whether the first row is a header, and whether to replace the
 * list or append to it. The static ShowPasteListDialog methods build the dialog, seed it from the
 * caller's values, show it, and copy the choices back only when it is accepted. While the dialog
 * is open it listens to the shared clipboard monitor, so the Paste button is enabled only while
 * the clipboard holds text.
 */
using Views;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Morph
{
    internal partial class PasteListDialog : DialogWindowBase
    {

        public PasteListDialog(DecimalSeparator defaultDecimalSeparator = DecimalSeparator.Point)
        {
            InitializeComponent();

            // Space is the preselected field separator, while the decimal separator default comes
            // from the caller through the constructor argument.
            cboSeparator.Initialize(TextSeparatorType.Space, [TextSeparatorType.Tab]);
            cboDecimalSeparator.Initialize(defaultDecimalSeparator);
            cboThousandSeparator.Initialize(ThousandSeparator.None);

            // The monitor is a shared singleton, so this subscription keeps the dialog reachable
            // until OnClosed removes it. The first SetAvailabilityOfControls call covers the
            // clipboard state that exists before any change event arrives.
            Morph.Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;
            SetAvailabilityOfControls();
        }

        protected override void OnClosed(EventArgs e)
        {
            Morph.Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;
            base.OnClosed(e);
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), btnPaste);
        }

        private void clipboardMonitor_ClipboardChanged(object sender, System.EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            // Checks that the chosen decimal and thousand separators can be used together. If the
            // check fails, the method returns and the dialog stays open so the user can correct
            // the choice.
            if (!ValidationHelper.ValidateSeparators(DecimalSeparator, ThousandSeparator, cboDecimalSeparator))
            {
                return;
            }

            // Setting DialogResult on a modal WPF window closes it and makes ShowDialog return
            // true.
            DialogResult = true;
        }

        public bool ShowNoHeader
        {
            get { return chkNoHeader.Visibility == Visibility.Visible; }
            set
            {
                WpfUtil.SetVisibility(value, chkNoHeader);
            }
        }

        public bool NoHeader
        {
            get { return chkNoHeader.IsChecked.Value; }
            set { chkNoHeader.IsChecked = value; }
        }

        public bool ShowTextSeparator
        {
            get { return tbSeparator.Visibility == Visibility.Visible; }
            set
            {
                WpfUtil.SetVisibility(value, tbSeparator, cboSeparator);
            }
        }

        private TextSeparator TextSeparator
        {
            get { return new TextSeparator(this.TextSeparatorType); }
        }

        private TextSeparatorType TextSeparatorType
        {
            get { return cboSeparator.SelectedEnumValue<TextSeparatorType>(); }
        }

        public DecimalSeparator DecimalSeparator
        {
            get { return cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>(); }
        }

        private ThousandSeparator ThousandSeparator
        {
            get { return cboThousandSeparator.SelectedEnumValue<ThousandSeparator>(); }
        }

        public bool ReplaceList
        {
            // Index 0 of the append/replace selector yields true; any other index yields false.
            get { return rsAppendReplace.SelectedIndex == 0; }
        }

        public static bool ShowPasteListDialog(
            ref DecimalSeparator decimalSeparator,
            out TextSeparator textSeparator,
            out ThousandSeparator thousandSeparator,
            ref bool noHeader,
            out bool replaceList,
            bool showNoHeader,
            Window owner)
        {
            // The out parameters get defaults first, so they are assigned even when the user
            // cancels. In that case the ref parameters keep the caller's values.
            textSeparator = new TextSeparator(TextSeparatorType.Space);
            thousandSeparator = ThousandSeparator.None;
            replaceList = false;

            var dialog = new PasteListDialog(decimalSeparator);

            dialog.ShowNoHeader = showNoHeader;
            dialog.NoHeader = noHeader;
            dialog.Owner = owner;

            // A null result from ShowDialog counts as cancel.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                noHeader = dialog.NoHeader;
                textSeparator = dialog.TextSeparator;
                decimalSeparator = dialog.DecimalSeparator;
                thousandSeparator = dialog.ThousandSeparator;
                replaceList = dialog.ReplaceList;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool ShowPasteListDialog(
            ref DecimalSeparator decimalSeparator,
            out ThousandSeparator thousandSeparator,
            ref bool noHeader,
            out bool replaceList,
            bool showNoHeader,
            Window owner)
        {
            thousandSeparator = ThousandSeparator.None;
            replaceList = false;

            var dialog = new PasteListDialog(decimalSeparator);

            dialog.ShowNoHeader = showNoHeader;
            dialog.NoHeader = noHeader;
            // This overload returns no text separator, so the separator label and combo box are
            // hidden.
            dialog.ShowTextSeparator = false;
            dialog.Owner = owner;

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                noHeader = dialog.NoHeader;
                decimalSeparator = dialog.DecimalSeparator;
                thousandSeparator = dialog.ThousandSeparator;
                replaceList = dialog.ReplaceList;
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}

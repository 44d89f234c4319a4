/*
 * Shows a modal dialog that asks for decimal and thousand separators, a mode choice and a remember
 * flag, and keeps its Paste button enabled only while the clipboard holds text. The constructor
 * subscribes to the monitor's clipboard event and OnClosed unsubscribes; TryShowDialog seeds the
 * dialog from the caller's values and copies the choices back only after OK passes validation.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;
using System;
using System.Windows;
using Morph.Wpf.Common.Services;

namespace App.Views
{
  /// <summary>
  /// Interaction logic for CopyDialog.xaml
  /// </summary>
  internal sealed partial class SeparatorDialog : DialogWindowBase
  {
    private ClipboardMonitor m_clipboardMonitor;

    public SeparatorDialog(ClipboardMonitor clipboardMonitor, DecimalSeparator defaultDecimalSeparator = default(DecimalSeparator))
    {
      InitializeComponent();
      DecimalSeparatorBox.Initialize(defaultDecimalSeparator);
      ThousandSeparatorBox.Initialize(default(ThousandSeparator));
      m_clipboardMonitor = clipboardMonitor;
      if (m_clipboardMonitor != null)
        m_clipboardMonitor.ClipboardChanged += onClipboardChanged;
      // Sets the initial Paste state, since the event only reports later changes.
      UpdateClipboardUi();
    }

    protected override void OnClosed(EventArgs e)
    {
      if (m_clipboardMonitor != null)
        m_clipboardMonitor.ClipboardChanged -= onClipboardChanged;
      // Detaching the handler stops the monitor's delegate from keeping the closed dialog alive.
      base.OnClosed(e);
    }

    private void UpdateClipboardUi()
    {
      WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), PasteButton);
    }

    private void onClipboardChanged(object sender, EventArgs args)
    {
      UpdateClipboardUi();
    }

    private void onOkClick(object sender, RoutedEventArgs args)
    {
      // On failure DialogResult stays unset, so the dialog stays open for correction.
      if (!ValidationHelper.ValidateSeparators(GetDecimalSeparator(), ThousandSeparator, DecimalSeparatorBox))
        return;
      DialogResult = true;
    }

    public bool GetRemember() { return m_dontAskAgainCheckBox.IsChecked.Value; }

    public void SetRemember(bool value) { m_dontAskAgainCheckBox.IsChecked = value; }

    public DecimalSeparator GetDecimalSeparator() { return DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>(); }

    private ThousandSeparator ThousandSeparator { get { return ThousandSeparatorBox.SelectedEnumValue<ThousandSeparator>(); } }

    public bool IsFirstModeSelected() { return ModeSelector.SelectedIndex == 0; }

    public static bool TryShowDialog(ref DecimalSeparator decimalSeparator, out ThousandSeparator thousandSeparator, ref bool doNotAskAgain, out bool useXlColumnNames, ClipboardMonitor clipboardMonitor, Window owner)
    {
      bool ok = true;
      // Out values must be assigned on every path; on cancel the caller gets these defaults while
      // the ref arguments keep their values.
      thousandSeparator = default(ThousandSeparator);
      useXlColumnNames = false;
      SeparatorDialog dlg = new SeparatorDialog(clipboardMonitor, decimalSeparator);
      dlg.SetRemember(doNotAskAgain);
      dlg.Owner = owner;
      // ShowDialog returns a nullable bool, so both false and null count as cancel.
      if (dlg.ShowDialog() == ok)
      {
        doNotAskAgain = dlg.GetRemember();
        decimalSeparator = dlg.GetDecimalSeparator();
        thousandSeparator = dlg.ThousandSeparator;
        // Mode index 0 is reported as the column-names choice.
        useXlColumnNames = dlg.IsFirstModeSelected();
        return true;
      }
      return false;
    }
  }
}

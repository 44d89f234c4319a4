/*
 * Modal import options dialog that collects a decimal separator, a checkbox option and a list
 * choice, and returns them through ShowOptions. The clipboard item is enabled only while the
 * clipboard holds data. It is kept current by subscribing to the shell's clipboard watcher in the
 * constructor and unsubscribing in OnClosed.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Views
{
	sealed partial class ImportOptionsDialog : StyledWindow
	{
		public ImportOptionsDialog()
		{
			InitializeComponent();
			separatorComboBox.Initialize<DecimalSeparator>(DecimalSeparator.Dot, Array.Empty<DecimalSeparator>());
			AppServices.MainShell().ClipboardWatcher().ClipboardChanged += Clipboard_Changed;
			UpdateClipboardItem();
		}
		protected override void OnClosed(EventArgs e)
		{
			// Unsubscribing stops the watcher from holding a reference to the closed window and
			// updating its controls.
			AppServices.MainShell().ClipboardWatcher().ClipboardChanged -= Clipboard_Changed;
			base.OnClosed(e);
		}
		private void UpdateClipboardItem()
		{
			WpfUtil.EnableControls(AppServices.ClipboardData().HasData(), new UIElement[] { clipboardItem });
		}
		private void Clipboard_Changed(object sender, EventArgs e)
		{
			UpdateClipboardItem();
		}
		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
		public bool OptionChecked()
		{
			return optionCheckBox.IsChecked.Value;
		}
		public DecimalSeparator SelectedDecimalSeparator()
		{
			return separatorComboBox.SelectedEnumValue<DecimalSeparator>();
		}
		public bool FirstChoiceSelected()
		{
			return choiceList.SelectedIndex == 0;
		}
		/// <summary>
		/// Shows the dialog; returns false if it was cancelled
		/// </summary>
		public static bool ShowOptions(out DecimalSeparator separator, out bool optionChecked, out bool firstChoiceSelected)
		{
			// These values are returned on cancel. The separator here is Comma, although the combo
			// box opens on Dot.
			optionChecked = false;
			separator = DecimalSeparator.Comma;
			firstChoiceSelected = false;
			ImportOptionsDialog dialog = new ImportOptionsDialog();
			// ShowDialog returns a nullable bool, so both false and null count as a cancel.
			if (dialog.ShowDialog() == true)
			{
				optionChecked = dialog.OptionChecked();
				separator = dialog.SelectedDecimalSeparator();
				firstChoiceSelected = dialog.FirstChoiceSelected();
				return true;
			}
			return false;
		}
	}
}

/*
 * A dialog that turns text on the clipboard into a Dataset. It enables its controls only while the
 * clipboard monitor reports text. On OK it reads the header, text separator and decimal separator
 * choices, parses the clipboard text on a background task and closes with a true result.
 * ShowImportDialog opens it modally and returns the parsed Dataset, or null when the dialog did
 * not end with true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;

namespace App
{
	/// <summary>Interaction logic for ClipboardImportDialog.xaml</summary>
	internal sealed partial class ClipboardImportDialog
	{
		private Dataset mDataset;
		/// <summary>
		/// Set once the window has closed, so an OK parse that finishes after an Escape close does
		/// not set DialogResult.
		/// </summary>
		private bool mClosed;

		public ClipboardImportDialog()
		{
			InitializeComponent();
			TextSeparatorBox.Initialize(TextSeparatorType.NewLine, TextSeparatorType.Tab, TextSeparatorType.Comma);
			DecimalSeparatorBox.Initialize(DecimalSeparator.Point);
			Loaded += WpfWindow_Loaded;
		}

		public Dataset GetDataset()
		{
			return mDataset;
		}

		private void SetDataset(Dataset dataset)
		{
			mDataset = dataset;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Close();
				e.Handled = true;
			}

			base.OnPreviewKeyDown(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Unsubscribes the handler that WpfWindow_Loaded added, so clipboard changes no longer
			// reach a closed window.
			AppServices.ClipboardMonitor().ClipboardChanged -= ClipboardChanged;
			mClosed = true;
			base.OnClosed(e);
		}

		private void WpfWindow_Loaded(object e, EventArgs s)
		{
			AppServices.ClipboardMonitor().ClipboardChanged += ClipboardChanged;
			UpdateState();
		}

		private void ClipboardChanged(object e, EventArgs s)
		{
			UpdateState();
		}

		private void UpdateState()
		{
			bool containsText = AppServices.ClipboardReader().ContainsText();
			// With no text on the clipboard, the busy overlay is shown and the import controls are
			// disabled.
			WpfUtil.SetVisibility(!containsText, BusyOverlay);
			WpfUtil.EnableControls(containsText, ActionPanel, HasHeaderCheckBox, TextSeparatorBox, DecimalSeparatorBox);
		}

		private async void ButtonOkayClick(object e, RoutedEventArgs s)
		{
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				// If the clipboard text is null or empty, nothing happens and the dialog stays
				// open.
				string content = System.Windows.Clipboard.GetText();

				if (!string.IsNullOrEmpty(content))
				{
					// Every option is read here on the UI thread, before the parse moves to a
					// worker thread.
					bool hasHeader = HasHeaderCheckBox.IsChecked.Value;
					DecimalSeparator decimalSeparator = GetDecimalSeparator();
					TextSeparator textSeparator = GetTextSeparator();

					BusyIndicator.Show(ResourceStrings.Get(-1152334255), null, null, 500);

					Dataset result = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(content, hasHeader, textSeparator, decimalSeparator));

					BusyIndicator.Hide();

					SetDataset(result);
					// WPF throws if DialogResult is set on a window that has already closed, which
					// can happen while the parse was awaited.
					if (!mClosed)
						DialogResult = true;
				}

				Mouse.OverrideCursor = null;
			}
			catch (Exception ex)
			{
				// After a failure the cursor and busy indicator are reset and the dialog stays
				// open, so the user can retry.
				Mouse.OverrideCursor = null;
				BusyIndicator.Hide();

				ErrorLogger.Log(ex, ResourceStrings.Get(-1152280292));
				MessageDisplay.ShowError(ResourceStrings.Get(-1152382115) + ex.Message);
			}
		}

		private TextSeparator GetTextSeparator()
		{
			return new TextSeparator(GetTextSeparatorType());
		}

		private TextSeparatorType GetTextSeparatorType()
		{
			return TextSeparatorBox.SelectedEnumValue<TextSeparatorType>();
		}

		private DecimalSeparator GetDecimalSeparator()
		{
			return DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
		}

		public static Dataset ShowImportDialog()
		{
			const bool hasResult = true;

			ClipboardImportDialog popup = new ClipboardImportDialog();

			bool? result = popup.ShowDialog();

			// Closing with Escape gives false, so the method returns null.
			return result == hasResult ? popup.GetDataset() : null;
		}
	}
}

/*
 * Lets the user turn the text currently on the clipboard into a Dataset. The constructor sets the
 * separator choosers. Loading subscribes to the workspace's clipboard notifications so the
 * controls follow whether the clipboard has content, and closing removes that subscription. The
 * import handler parses the text on a background task and stores the result in a field. The static
 * ShowImportDialog reads that field only when the dialog closes with a true result and returns
 * null in every other case.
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

namespace App.Views
{
	/// <summary>Dialog for importing clipboard text into a NamedDataset.</summary>
	internal sealed partial class ClipboardImportDialog
	{
		/// <summary>
		/// Holds the parsed result and stays null until an import succeeds, so GetDataset returns
		/// null before then.
		/// </summary>
		private Dataset namedDataset;

		///	<summary>Default ctor.</summary>
		public ClipboardImportDialog()
		{
			this.InitializeComponent();

			// Tab is the initial separator choice, and NewLine and CarriageReturn are passed to
			// Initialize as a separate set.
			this.SeparatorTypeBox.Initialize(TextSeparatorType.Tab, new[] { TextSeparatorType.NewLine, TextSeparatorType.CarriageReturn });
			// The decimal separator starts from the application's preference, while thousands
			// grouping starts at None.
			this.DecimalSeparatorBox.Initialize(AppContext2.GetApplication().Preferences.GetDecimalSeparator());
			this.ThousandSeparatorBox.Initialize(ThousandSeparator.None);

			// The clipboard subscription is made on Loaded so that it pairs with the unsubscribe
			// in OnClosed.
			this.Loaded += this.OnLoaded;
		}

		/// <summary>Get the data set.</summary>
		public Dataset GetDataset()
		{
			return namedDataset;
		}

		private void SetNamedDataset(Dataset dataset)
		{
			namedDataset = dataset;
		}

		// ====================================================================

		protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// Escape closes without setting DialogResult, so ShowImportDialog returns null;
			// marking the key handled stops it from tunnelling further.
			if (e.Key == Key.Escape)
			{
				Close();
				e.Handled = true;
			}

			base.OnPreviewKeyDown(e);
		}

		// ====================================================================
		// Events.

		protected override void OnClosed(System.EventArgs e)
		{
			// Without this the workspace's event would keep referencing the closed dialog and keep
			// calling its handler.
			AppContext2.GetWorkspace().ClipboardChanged -= this.OnClipboardChanged;

			base.OnClosed(e);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			AppContext2.GetWorkspace().ClipboardChanged += this.OnClipboardChanged;
			this.EnableDisableControls();
		}

		private void OnClipboardChanged(object sender, System.EventArgs e)
		{
			this.EnableDisableControls();
		}

		/// <summary>Check if the clipboard is empty. If the clipboard is empty show a warning panel.</summary>
		private void EnableDisableControls()
		{
			// Runs on load and after every clipboard change. With nothing on the clipboard the
			// warning panel is shown and the import inputs are disabled.
			bool hasClipboard = AppContext2.GetClipboardManager().HasClipboard();
			WpfUtil.SetVisibility(!hasClipboard, this.NoClipboardPanel);
			WpfUtil.EnableControls(hasClipboard, this.ImportButton, this.FirstRowHeaderCheck, this.SeparatorTypeBox, this.DecimalSeparatorBox);
		}

		/// <summary>
		/// This click handler is async void, so every exception is caught here because none can
		/// reach a caller.
		/// </summary>
		private async void OnOKButtonClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				string text = System.Windows.Clipboard.GetText();
				// Empty or missing text ends the handler quietly and leaves the dialog open.
				if (string.IsNullOrEmpty(text))
				{
					return;
				}

				bool hasRecordHeaders = this.FirstRowHeaderCheck.IsChecked.Value;
				var ds = this.GetDecimalSeparator();
				var ts = this.GetThousandSeparator();
				var separatorInfo = this.GetTextSeparatorInfo();
				// The separators are checked before any parsing, and a rejected pair leaves the
				// dialog open.
				if (Confirmations.ValidateSeparators(ds, ts, this.DecimalSeparatorBox))
				{
					Mouse.OverrideCursor = Cursors.Wait;
					BusyIndicator.Show(this.LocalizeText("FormClipboardTextImportStatusParsingClipboardText"), null, null, 500);

					// All control values are read above on the UI thread, and only the parsing
					// runs on the thread pool; the await resumes on the UI thread for the steps
					// below.
					Dataset parsedDataset = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(text, hasRecordHeaders, separatorInfo, ds, ts));

					BusyIndicator.Hide();

					// The dataset is stored before DialogResult is set, because setting it closes
					// the modal dialog and ShowImportDialog then reads the field.
					this.SetNamedDataset(parsedDataset);
					this.DialogResult = true;
				}
			}
			catch (Exception ex)
			{
				// The wait cursor and busy indicator are cleared before the error box so neither
				// stays up while the user reads it.
				Mouse.OverrideCursor = null;
				BusyIndicator.Hide();

				ErrorLogger.RegisterException(ex, "Failed to import NamedDataset from clipboard.");
				MessageDialogs.ShowError(string.Format(this.LocalizeText("MessageErrorFailedToImportNamedDatasetFromClipboard"), ex.Message), this);
			}
			finally
			{
				// Also runs on the early return and on the rejected-validation path, so the cursor
				// is reset in every case.
				Mouse.OverrideCursor = null;
			}
		}

		private TextSeparator GetTextSeparatorInfo()
		{
			return new TextSeparator(this.GetTextSeparatorType());
		}

		private TextSeparatorType GetTextSeparatorType()
		{
			var tst = this.SeparatorTypeBox.SelectedEnumValue<TextSeparatorType>();
			return tst;
		}

		private DecimalSeparator GetDecimalSeparator()
		{
			var ds = this.DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
			return ds;
		}

		private ThousandSeparator GetThousandSeparator()
		{
			var ts = this.ThousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
			return ts;
		}

		// ====================================================================

		/// <summary>Show a modal <see cref="ClipboardImportDialog"/> based on the clipboard content.</summary>
		public static Dataset ShowImportDialog(System.Windows.Window owner)
		{
			var dlg = new ClipboardImportDialog() { Owner = owner };
			bool? ok = dlg.ShowDialog();
			// ShowDialog blocks until the dialog closes, and only an explicit true result returns
			// the parsed dataset.
			return ok == true ? dlg.GetDataset() : null;
		}
	}
}

/*
 * Shows a modal dialog that turns the text on the clipboard into a Dataset, using the column,
 * decimal and thousand separators the user picks. Show opens it with ShowDialog and returns the
 * parsed dataset only when the dialog ends with DialogResult true. While the window is open it
 * listens to the clipboard watcher, so the paste inputs are enabled or disabled as clipboard
 * content comes and goes. On OK the clipboard text is parsed on a worker thread, the result is
 * stored, and the dialog closes with success.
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

namespace Editors
{
	internal partial class ClipboardImportDialog : DialogWindowBase
	{
		/// <summary>
		/// Holds the parsed dataset; it stays null unless the OK handler finishes a parse.
		/// </summary>
		private Dataset _result;
		/// <summary>
		/// Set in OnClosed so the OK handler can see, after its await, that the window is gone and
		/// skip setting DialogResult, which WPF does not allow once the dialog is closed.
		/// </summary>
		private bool _closed;

		public ClipboardImportDialog()
		{
			this.InitializeComponent();
			this.textSeparatorBox.Initialize(TextSeparatorType.Tab, new[] { TextSeparatorType.Comma, TextSeparatorType.Semicolon });
			this.decimalSeparatorBox.Initialize(AppIcons.GetApp().Preferences.GetDefaultDecimalSeparator(), null);
			this.thousandSeparatorBox.Initialize(ThousandSeparator.None, null);

			this.Loaded += this.OnLoaded;
		}

		public Dataset GetDataset()
		{
			return _result;
		}

		private void SetDataset(Dataset e)
		{
			_result = e;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Closing this way leaves DialogResult unset, so ShowDialog returns false and Show
			// returns null.
			if (e.Key == Key.Escape)
			{
				this.Close();
				e.Handled = true;
			}
			base.OnPreviewKeyDown(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Pairs with the subscription in OnLoaded, so clipboard changes stop reaching a closed
			// dialog.
			AppIcons.GetClipboardWatcher().ClipboardChanged -= new EventHandler(this.OnClipboardChanged);
			this._closed = true;
			base.OnClosed(e);
		}
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			AppIcons.GetClipboardWatcher().ClipboardChanged += new EventHandler(this.OnClipboardChanged);
			this.UpdateUi();
		}
		private void OnClipboardChanged(object sender, EventArgs e)
		{
			this.UpdateUi();
		}
		private void UpdateUi()
		{
			// The paste hint is visible exactly when the inputs are disabled.
			var canPaste = AppIcons.GetClipboardService().CanPasteData;
			WpfUtil.SetVisibility(!canPaste, this.pasteHint);
			WpfUtil.EnableControls(
				canPaste,
				this.pasteGroup,
				this.headerToggle,
				this.textSeparatorBox,
				this.decimalSeparatorBox,
				this.thousandSeparatorBox
			);
		}

		private async void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				var text = Clipboard.GetText();
				// With no clipboard text nothing happens and the dialog stays open.
				if (!string.IsNullOrEmpty(text))
				{
					// All choices are read here on the UI thread, because the lambda passed to
					// Task.Run runs on another thread and must not touch the controls.
					var firstRowHasHeaders = this.headerToggle.IsChecked.Value;
					var decimal2 = this.GetDecimalSeparator();
					var thousand = this.GetThousandSeparator();
					var separator = this.GetSeparator();

					// If the separator check returns false, nothing is parsed and the dialog stays
					// open so the user can change the choices.
					if (SeparatorValidator.CheckDecimalsWarning(decimal2, thousand, this.decimalSeparatorBox))
					{
						Mouse.OverrideCursor = Cursors.Wait;
						BusyIndicator.Show(this.GetStr(StringTable.Get(1647221619)), null, null, 500);

						Dataset dataset = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(text, firstRowHasHeaders, separator, decimal2, thousand));

						BusyIndicator.Hide();
						this.SetDataset(dataset);
						// The user may have closed the window, for example with Escape, while the
						// parse was running.
						if (!this._closed)
							this.DialogResult = true;
					}
				}
				Mouse.OverrideCursor = null;
			}
			catch (Exception ex)
			{
				// A failure can come after the wait cursor and busy indicator were shown, so both
				// are reset here. The dialog stays open after the error message.
				Mouse.OverrideCursor = null;
				BusyIndicator.Hide();
				ErrorLogger.LogEx(ex, StringTable.Get(1647170721));
				MessageBoxService.ShowError(string.Format(this.GetStr(StringTable.Get(1647281193)), ex.Message), this);
			}
		}
		private TextSeparator GetSeparator()
		{
			return new TextSeparator(this.GetSeparatorType());
		}

		// Helpers

		private TextSeparatorType GetSeparatorType()
		{
			return this.textSeparatorBox.SelectedEnumValue<TextSeparatorType>();
		}

		private DecimalSeparator GetDecimalSeparator()
		{
			return this.decimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
		}

		private ThousandSeparator GetThousandSeparator()
		{
			return this.thousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
		}
		public static Dataset Show(Window owner)
		{
			var result = true;

			var window = new ClipboardImportDialog()
			{
				Owner = owner
			};

			var res = window.ShowDialog();
			// ShowDialog returns a nullable bool, so both false and null give a null result.
			return res == result ? window.GetDataset() : null;
		}

	}
}

/*
 * Dialog that searches the server's log files for warning and error entries and lets the user
 * browse them by day, then by time, then by message. Find runs LogFileSearcher asynchronously over
 * a period chosen in one combo and a level filter chosen in the other. Its daily results fill the
 * day list, and each selection change cascades: a day fills the time list, a time fills the
 * details box, and control availability is refreshed. A delayed progress indicator shares one
 * cancellation source with the search. Window placement is read from and saved to
 * Global.Configuration.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Logging;
using Morph.Wpf.Common.Utils;
using System.Threading;
using Morph.Scheduler;
using Morph.Util;
using System.Threading.Tasks;

namespace Morph.Server.Monitor
{
	partial class LogSearchDialog
	{
		public string LogsFolder { get; private set; } = string.Empty;

		public string LogFileName { get; private set; } = string.Empty;

		public LogSearchDialog()
		{
			InitializeComponent();
			
			// Both combos are filled from their enums, and index 0 is selected so Period and
			// LogLevelFilter always return a value.
			cboPeriod.Initialize<LogSearchPeriod>();
			cboFilter.Initialize<LogLevelFilter>();

			cboPeriod.SelectedIndex = 0;
			cboFilter.SelectedIndex = 0;

			lstDays.Initialize(typeof(DailyLogSearchEntries));
			lstDays.SetColumns([new("", "Date")]);
			lstDays.SelectionChangedCallback = HandleDateChanged;

			// Time rows show one status icon each; ImageCount 1 matches the single-element array
			// returned by GetTimesListItemImage.
			lstTimes.Initialize(typeof(LogSearchEntryListItem));
			lstTimes.SetColumns([new("", "Timestamp")]);
			lstTimes.SelectionChangedCallback = HandleTimeChanged;
			lstTimes.GetImageCallback = GetTimesListItemImage;
			lstTimes.ImageCount = 1;
      
			// This reads Global.Configuration, so the dialog must be created after Global.Start
			// has read the configuration.
			ReadSettings();
		}

		/// <summary>
		/// A single source serves both the running search and the delayed progress indicator;
		/// cancelling it stops both.
		/// </summary>
		CancellationTokenSource? _ctsProgress;

		#region Events

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Sizing switches to manual after initialization so the restored or user-chosen size
			// is not overridden by content size.
			SizeToContent = SizeToContent.Manual;
			ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		protected override void OnClosed(EventArgs e)
		{
			// Closing cancels any search in progress; Find then ends through its
			// OperationCanceledException handler.
			_ctsProgress?.Cancel();
			SaveSettings();
			base.OnClosed(e);
		}

    private void window_Loaded(object sender, RoutedEventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);
			SetAvailabilityOfControls();
		}

		private async void btnFind_Click(object sender, RoutedEventArgs e)
		{
			await Find();
		}

		private void HandleDateChanged()
		{
			ShowTimeEntries();
		}

		private void HandleTimeChanged()
		{
			ShowLogSearchEntry();
		}

		private ImageSource[]? GetTimesListItemImage(int index)
		{
			var item = lstTimes.ItemsSource![index] as LogSearchEntryListItem;
			return item != null ? [item.Image] : null;
		}

		private void btnCopy_Click(object sender, RoutedEventArgs e)
		{
			CopyDetails();
		}

		#endregion

		#region Search

		async Task Find()
		{
			try
			{
				WpfUtil.EnableControls(false, cboPeriod, cboFilter, btnFind);

				// Any earlier search is cancelled before a new token is created.
				_ctsProgress?.Cancel();
				_ctsProgress = new CancellationTokenSource();
				ShowProgressIndicator(_ctsProgress.Token);
				
				var searcher = new LogFileSearcher(LogsFolder, LogFileName);
				var result = await searcher.SearchAsync(FromDate, LogLevelFilter, _ctsProgress.Token);
				if (result.DailyEntries.Count > 0)
				{
					lstDays.ItemsSource = result.DailyEntries;
				}
				else
				{
					lstDays.ItemsSource = null;
				}
				// Setting the day list's source changes its active item, so the time list and
				// details are rebuilt explicitly here.
				ShowTimeEntries();
				int cntUnparsed = result.UnparsedLineCount;
				if (cntUnparsed > 0)
				{
					lblUnparsed.Text = ContractsUtil.QuantityString(cntUnparsed, "line") + " couldn't be parsed.";
				}
				else
				{
					lblUnparsed.Text = string.Empty;
				}

				// Results count as found when lines could not be parsed even though no entries
				// matched, so the grid with the unparsed-line note is still shown.
				bool found = result.DailyEntries.Count > 0 || cntUnparsed > 0;
				WpfUtil.SetVisibility(found, gridEntries);
				WpfUtil.SetVisibility(!found, lblNoEntries);
				WpfUtil.SetVisibility(lblUnparsed.HasText, lblUnparsed);

				WpfUtil.EnableControls(true, cboPeriod, cboFilter, btnFind);

				// Cancelling after completion keeps ShowProgressIndicator from showing the spinner
				// when the search finished within its 250 ms delay.
				_ctsProgress.Cancel();
				HideProgressIndicator();
				SetAvailabilityOfControls();
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				WpfUtil.EnableControls(true, cboPeriod, cboFilter, btnFind);
				_ctsProgress?.Cancel();
				HideProgressIndicator();
				MessageBoxHelper.ErrorMessageBox(ex.Message, this);
			}
		}

		void ShowTimeEntries()
		{
			if (SelectedDailyEntry is not null)
			{
				// Each entry is wrapped so the list can show a time string and a level icon.
				lstTimes.ItemsSource = SelectedDailyEntry.Entries
					.Select(obj => { return new LogSearchEntryListItem(obj); })
					.ToList();
			}
			else
			{
				lstTimes.ItemsSource = null;
			}
			ShowLogSearchEntry();
			SetAvailabilityOfControls();
		}

		void ShowLogSearchEntry()
		{
			if (SelectedLogSearchEntry is not null)
			{
				txtDetails.Text = SelectedLogSearchEntry.Message;
			}
			else
			{
				txtDetails.Text = string.Empty;
			}
			SetAvailabilityOfControls();
		}

		void CopyDetails()
		{
			if (!string.IsNullOrEmpty(Details))
			{
				ClipboardHelper.Copy(Details, this);
			}
		}

		void SetAvailabilityOfControls()
		{
			WpfUtil.EnableControls(!string.IsNullOrEmpty(Details), btnCopy);
			if (SelectedLogSearchEntry is not null)
			{
				tbDetails.Text = SelectedLogSearchEntry.LogLevel == LogLevel.Warning ? "Warning details" : "Error details";
			}
			else
			{
				tbDetails.Text = "Details";
			}
		}

		#endregion

		#region Config

		void ReadSettings()
		{
			ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.LogSearchDialogLocationAndSize);
		}

		void SaveSettings()
		{
			// Placement is saved only in the normal state, so minimized or maximized bounds are
			// not stored.
			if (WindowState == WindowState.Normal)
			{
				ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.LogSearchDialogLocationAndSize);
			}
		}

		#endregion

		#region Properties

		DailyLogSearchEntries? SelectedDailyEntry => lstDays.ActiveItem as DailyLogSearchEntries;

		LogSearchEntry? SelectedLogSearchEntry => (lstTimes.ActiveItem as LogSearchEntryListItem)?.Entry;

		DateTime FromDate
		{
			get
			{
				// The selected period's numeric value picks 30, 60 or 90 days; e.g. with 60, the
				// search starts at midnight 60 days before today.
				int d = HelperUtil.Choose((int)Period, new[] { 30, 60, 90 });
				return DateTime.Now.Date.AddDays(-d);
			}
		}

		LogSearchPeriod Period => cboPeriod.SelectedEnumValue<LogSearchPeriod>();

		LogLevelFilter LogLevelFilter => cboFilter.SelectedEnumValue<LogLevelFilter>();

		string Details => txtDetails.Text.Trim();

		#endregion

		#region Progress Indicator

		async void ShowProgressIndicator(CancellationToken token)
		{
			try
			{
				// The indicator appears only if the search is still running after 250 ms, which
				// avoids a flicker on quick searches.
				await Task.Delay(250, token);
				if (!token.IsCancellationRequested)
				{
					WpfUtil.SetVisibility(false, gridEntries, lblNoEntries, lblUnparsed);
					WpfUtil.SetVisibility(true, ctlProgress);
				}
			}
			catch (OperationCanceledException) { }
		}

		void HideProgressIndicator()
		{
			WpfUtil.SetVisibility(false, ctlProgress);
		}

		#endregion

		public static void ShowLogSearchDialog(string logsFolder, string logFileName, Window? owner = null)
		{
			// The folder and file name are set through the initializer after the constructor runs
			// but before ShowDialog, so Find always sees them.
			var diag = new LogSearchDialog() { LogsFolder = logsFolder, LogFileName = logFileName, Owner = owner };
			diag.ShowDialog();
		}
  }
}

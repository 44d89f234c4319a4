using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Morph.Controls.Workspace;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;

namespace App.Views
{
	/// <summary>
	/// A window for searching a dataset for values that matches a specific value or pattern
	/// </summary>
	internal sealed partial class SearchDatasetWindow : Window
	{
		List<ColumnFormat> columnFormats = new List<ColumnFormat>();

		WorkspaceTableControl wtc;

		public SearchDatasetWindow()
		{
			InitializeComponent();
			searchModeSelector.Initialize<SearchMode>();

			InitUi();
			InitPlacementAndSize();
		}

		/// <summary>
		/// Sets the workspace table control with which to search
		/// </summary>
		public void SetTable(WorkspaceTableControl workspaceTableControl)
		{
			ApplyTable(workspaceTableControl);
		}

		/// <summary>
		/// Activates the dialog with a new workspace table control with which to search
		/// </summary>
		public void ApplyTable(WorkspaceTableControl workspaceTableControl)
		{
			wtc = workspaceTableControl;

			// Old messages are cleared first, so messages from a previous table never stay
			// visible.
			warningText.Text = string.Empty;
			infoText.Text = string.Empty;
			{
				if (wtc is not null && wtc.ActiveAction is not null)
				{
					// An empty table shows only the info text. GuiStatus then hides the options
					// because there is nothing to search.
					if (WtDataGrid.TotalRowCnt == 0)
						infoText.Text = Localize(CsStrings.SearchDatasetInfoNoResults);
					else if (!wtc.ActiveAction.IsOutputValid)
						warningText.Text = Localize(CsStrings.SearchDatasetMessageOutputIsInvalid);
				}
			}

			GuiStatus();
		}

		/// <summary>
		/// Saves gui placement and size
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Cancelling here stops the background loop and the delayed progress indicator once
			// the window goes away.
			CancelSearch();
			SavePlacementAndSize();
			base.OnClosing(e);
		}

		/// <summary>
		/// Resets the memory of the last used search settings
		/// </summary>
		public void ResetResultsValid()
		{
			// The next search then starts from the top instead of after the active cell.
			lastSearchWasSucessful = false;
		}

		#region User interface

		void InitUi()
		{
			switch (SearchMode)
			{
				case SearchMode.Text:
					valueComboBox.Initialize<TextSearchMode>();
					valueComboBox.Width = 130;
					break;

				case SearchMode.Number:
					valueComboBox.Initialize<NumberSearchMode>();
					valueComboBox.Width = 100;
					break;

				case SearchMode.Empty:
					valueComboBox.Initialize<EmptySearchMode>();
					valueComboBox.Width = 170;
					break;

				default:
					break;
			}

			GuiStatus();
			// The combo box was just refilled for the new mode, so the first option is selected to
			// avoid reading a stale index.
			valueComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Sets the search mode
		/// </summary>
		void searchModeComboBox_Initialized(object sender, StringEventArgs searchMode)
		{
			InitUi();
		}

		/// <summary>
		/// Sets the enabled status of the button
		/// </summary>
		void textTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			GuiStatus();
		}

		/// <summary>
		/// Starts a search if return or enter is pressed
		/// </summary>
		async void textTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				await SearchAsync(false);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Sets the enabled status of the button
		/// </summary>
		void numberTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			GuiStatus();
		}

		/// <summary>
		/// Starts a search if return or enter is pressed
		/// </summary>
		async void numberTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				await SearchAsync(false);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Searches for the next position
		/// </summary>
		async void searchButton_Click(object sender, RoutedEventArgs e)
		{
			await SearchAsync(false);
		}

		/// <summary>
		/// Sets the enabled and visibility status of the user interface controls
		/// </summary>
		void GuiStatus()
		{
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(warningText.Text), warningText);
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(infoText.Text), infoText);
			// Search options appear only when a table is set and has rows. This stops a search
			// being started on an empty grid.
			WpfUtil.SetVisibility(wtc is not null && WtDataGrid.TotalRowCnt > 0, tableResultsPanel, optionsPanel);
			WpfUtil.SetVisibility(SearchMode == SearchMode.Text, searchTextBox);
			WpfUtil.SetVisibility(SearchMode == SearchMode.Number, numberBox);

			// Text mode needs non-empty text and Number mode needs a parsed value before
			// searching. Empty mode needs no input.
			if (SearchMode == SearchMode.Text)
				WpfUtil.EnableControls(!string.IsNullOrEmpty(searchTextBox.Text), searchButton);
			else if (SearchMode == SearchMode.Number)
				WpfUtil.EnableControls((numberBox.Value is not null), searchButton);
			else
				WpfUtil.EnableControls(true, searchButton);
		}

		/// <summary>
		/// Searches dataset
		/// </summary>
		async Task SearchAsync(bool useLastUsedSearchSettings)
		{
			// Cancelling first stops any search still running from an earlier request, so only the
			// newest search goes on to move the selection.
			CancelSearch();

			if (!IsSearchRegexValid())
				return;

			if (SearchMode == SearchMode.Number && NumberSearchNumber is null)
				return;

			var ds = wtc?.GetActiveDataset();
			if (ds is null)
				return;

			// A different dataset makes the remembered position and column formats stale, so the
			// next search starts again from the top.
			if (ds.Equals(lastUsedDataset) == false)
			{
				lastSearchWasSucessful = false;
				columnFormats.Clear();
			}

			lastUsedDataset = ds;

			if (lastUsedSearchMode != SearchMode)
				lastSearchWasSucessful = false;

			lastUsedSearchMode = SearchMode;

			bool useLastUsedSettings = useLastUsedSearchSettings;

			if (SearchMode == SearchMode.Text)
			{
				if (lastUsedTextSearchMode != TextSearchMode || lastUsedTextSearchText != TextSearchText)
				{
					lastSearchWasSucessful = false;
					useLastUsedSettings = true;
				}

				lastUsedTextSearchMode = TextSearchMode;
				lastUsedTextSearchText = TextSearchText;
			}

			else if (SearchMode == SearchMode.Number)
			{
				if (lastUsedNumberSearchMode != NumberSearchMode || lastUsedNumberSearchNumber != NumberSearchNumber)
				{
					lastSearchWasSucessful = false;
					useLastUsedSettings = true;
				}

				lastUsedNumberSearchMode = NumberSearchMode;
				lastUsedNumberSearchNumber = NumberSearchNumber;
			}

			else // SearchMode.Empty
			{
				if (lastUsedEmptySearchMode != EmptySearchMode)
				{
					lastSearchWasSucessful = false;
					useLastUsedSettings = true;
				}

				lastUsedEmptySearchMode = EmptySearchMode;
			}

			// useLastUsedSettings set here means "start at cell 0,0". That happens when the last
			// search found nothing or when no cell is active. Otherwise the search resumes just
			// after the active cell.
			if (!useLastUsedSettings)
				useLastUsedSettings = lastSearchWasSucessful == false || ((wtc.DataGrid.ActiveRow == -1) && (wtc.DataGrid.ActiveCol == -1));

			int col = 0;
			int row = 0;

			// The search loops write through col and row. After the await, these locals hold the
			// matched cell.
			if (!useLastUsedSettings)
				FirstCellToSearch(out col, out row);

			searchCts = new CancellationTokenSource();
			cancelMsCts = new CancellationTokenSource();
			var ownSearchCts = searchCts;

			bool? found = false;

			// This is not awaited on purpose. It runs alongside the search and shows the progress
			// indicator only if the search lasts longer than
			// WAIT_TIME_UNTIL_SHOW_CANCEL_MESSAGE_IN_MS.
			SearchCancelMsAsync(cancelMsCts.Token);

			try
			{
				switch (SearchMode)
				{
					case SearchMode.Text:
						{

							// Control values are copied into locals before Task.Run. The search
							// then runs off the UI thread and never reads the controls.
							var text = TextSearchText;
							var textSearchMode = TextSearchMode;

							found = await Task.Run(() => SearchForText(text, textSearchMode, ds, ref col, ref row, ownSearchCts.Token));
						}
						break;

					case SearchMode.Number:

						var num = NumberSearchNumber.Value;
						var numberSearchMode = NumberSearchMode;

						found = await Task.Run(() => SearchForNumber(num, numberSearchMode, ds, ref col, ref row, ownSearchCts.Token));
						break;

					case SearchMode.Empty:

						var searchEmptyMode = EmptySearchMode;

						found = await Task.Run(() => SearchForEmptyValue(searchEmptyMode, ds, ref col, ref row, ownSearchCts.Token));
						break;
				}

				if (ReferenceEquals(ownSearchCts, searchCts))
					CancelMessage();

				// A null result means the search was cancelled, so no selection is made and no
				// message is shown.
				if (found.HasValue)
				{
					if (found.Value == true)
					{
						lastSearchWasSucessful = true;
						wtc.DataGrid.SelectCell(col, row);
					}
					else if (useLastUsedSettings)
					{
						// When a search already started from the top finds nothing, there is
						// nothing left to offer, so only a message is shown.
						Dialogs.ShowMessage(Localize(CsStrings.SearchDatasetMessageNoMoreMatches), this);
					}
					else if (Dialogs.ShowYesNo(Localize(CsStrings.SearchDatasetMessageNoMatches), this))
						await SearchAsync(true);
				}
			}
			catch (Exception ex)
			{
				AppServices.HandleExceptionGently(ex, Localize(CsStrings.SearchDatasetMessageSearchingFailed));
			}
		}

		/// <summary>
		/// Checks that regex is valid, if text search mode is set to regex
		/// </summary>
		bool IsSearchRegexValid()
		{
			var text = TextSearchText;
			if (SearchMode == SearchMode.Text && TextSearchMode == TextSearchMode.RegularExpression && !StringUtil.IsValidRegex(text))
			{
				searchTextBox.Focus();
				Dialogs.ShowError(Localize(CsStrings.SearchDatasetMessageIsNotAValidRegex), this);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets first cell location to search from
		/// </summary>
		void FirstCellToSearch(out int firstCol, out int firstRow)
		{
			// With 5 columns and active cell col 4, row 2, the search starts at col 0, row 3. With
			// active col 1, it starts at col 2 on the same row.
			firstCol = WtDataGrid.ActiveCol;
			firstRow = WtDataGrid.ActiveRow;

			// With no active cell (-1), the search starts at the first cell.
			if (firstCol < 0 || firstRow < 0)
			{
				firstCol = 0;
				firstRow = 0;
			}
			else if (firstCol < WtDataGrid.Columns.Count - 1)
				++firstCol;
			else if (firstRow < WtDataGrid.TotalRowCnt - 1)
			{
				firstCol = 0;
				++firstRow;
			}
			else
				++firstRow;
		}

		/// <summary>
		/// Check what the contents of cell and tries to match it with regex or pattern text
		/// </summary>
		bool? SearchForText(string text, TextSearchMode searchMode, Dataset ds, ref int firstCol, ref int firstRow, CancellationToken cancelToken)
		{
			// null is returned only when cancellation is seen.
			bool? found = false;

			// Only the first row starts at firstCol. After each row the column is reset to 0, so
			// later rows are scanned from their first column.
			for (; firstRow <= ds.Length - 1; ++firstRow)
			{
				for (; firstCol <= ds.Fields.Length - 1; ++firstCol)
				{
					if (cancelToken.IsCancellationRequested)
						return null;

					var refCell = ds.RefCell(firstCol, firstRow);

					// Cells that are neither text, number nor error are matched as empty text.
					string cellStr = string.Empty;
					if (refCell.IsText)
						cellStr = ((Cell.Text)refCell).Item;
					else if (refCell.IsNumber)
						cellStr = ContractsUtil.GetCellText(refCell, ds.Fields[firstCol].MetaColumn.Format);
					else if (refCell.IsError)
						cellStr = ((Cell.Error)refCell).Item.ToString();

					found = searchMode switch
					{
						TextSearchMode.Contains => StringUtil.StringContainsCaseInsensitive(cellStr, text),
						TextSearchMode.StartsWith => StringUtil.StringStartsWithCaseInsensitive(cellStr, text),
						TextSearchMode.EndsWith => StringUtil.StringEndsWithCaseInsensitive(cellStr, text),
						TextSearchMode.RegularExpression => Regex.IsMatch(cellStr, text),
						_ => found,
					};

					if (found == true)
						break;
				}

				if (found == true)
					break;

				// The reset is skipped when the inner loop broke on a match, which leaves firstCol
				// on the matched column.
				if (firstCol > ds.Fields.Length - 1) firstCol = 0;
			}

			return found;
		}

		/// <summary>
		/// Check what the number of a cell and tries to compare it with the given number
		/// </summary>
		bool? SearchForNumber(decimal num, NumberSearchMode searchMode, Dataset ds, ref int firstCol, ref int firstRow, CancellationToken cancelToken)
		{
			// This starts false rather than null, so a finished scan with no match reports false.
			// Non-number cells leave the previous value in place.
			bool? found = false;

			for (; firstRow <= ds.Length - 1; ++firstRow)
			{
				for (; firstCol <= ds.Fields.Length - 1; ++firstCol)
				{
					if (cancelToken.IsCancellationRequested)
						return null;

					var refCell = ds.RefCell(firstCol, firstRow);

					if (refCell.IsNumber)
					{
						decimal cellNum = ((Cell.Number)refCell).Item;

						found = searchMode switch
						{
							NumberSearchMode.Equals => (cellNum == num),
							NumberSearchMode.LessThan => (cellNum < num),
							NumberSearchMode.GreaterThan => (cellNum > num),
							_ => found,
						};
					}

					if (found == true)
						break;
				}

				if (found == true)
					break;

				if (firstCol > ds.Fields.Length - 1) firstCol = 0;
			}

			return found;
		}

		/// <summary>
		/// Check what the contents of cell and tries to match it with the given kind of empty value
		/// </summary>
		bool? SearchForEmptyValue(EmptySearchMode searchMode, Dataset ds, ref int firstCol, ref int firstRow, CancellationToken cancelToken)
		{
			bool? found = false;

			for (; firstRow <= ds.Length - 1; ++firstRow)
			{
				for (; firstCol <= ds.Fields.Length - 1; ++firstCol)
				{
					if (cancelToken.IsCancellationRequested)
						return null;

					var refCell = ds.RefCell(firstCol, firstRow);

					found = searchMode switch
					{
						EmptySearchMode.EmptyText => refCell.IsText && string.IsNullOrEmpty(((Cell.Text)refCell).Item),
						EmptySearchMode.EmptyValues => refCell.IsNothing,
						EmptySearchMode.EmptyValuesOrEmptyText => refCell.IsNothing || refCell.IsText && string.IsNullOrEmpty(((Cell.Text)refCell).Item),
						EmptySearchMode.Whitespace => refCell.IsText ? ((Cell.Text)refCell).Item is string s && s.Length > 0 && string.IsNullOrWhiteSpace(s) : found,
						_ => found,
					};

					if (found == true)
						break;
				}

				if (found == true)
					break;

				if (firstCol > ds.Fields.Length - 1) firstCol = 0;
			}

			return found;
		}

		/// <summary>
		/// The cast relies on the selector listing the items in the same order as SearchMode.
		/// </summary>
		SearchMode SearchMode => (SearchMode)searchModeSelector.SelectedIndex;
		TextSearchMode TextSearchMode => valueComboBox.SelectedEnumValue<TextSearchMode>();
		NumberSearchMode NumberSearchMode => valueComboBox.SelectedEnumValue<NumberSearchMode>();
		EmptySearchMode EmptySearchMode => valueComboBox.SelectedEnumValue<EmptySearchMode>();
		string TextSearchText => searchTextBox.Text;
		decimal? NumberSearchNumber => numberBox.Value;

		/// <summary>
		/// Cancels search
		/// </summary>
		void CancelSearch()
		{
			searchCts?.Cancel();
			cancelMsCts?.Cancel();
		}

		WsDataGrid WtDataGrid => wtc.DataGrid;

		const int WAIT_TIME_UNTIL_SHOW_CANCEL_MESSAGE_IN_MS = 100;

		/// <summary>
		/// Keep track of whether the last search was successful or not
		/// </summary>
		bool lastSearchWasSucessful = false;
		Dataset? lastUsedDataset;
		SearchMode lastUsedSearchMode;

		TextSearchMode lastUsedTextSearchMode;
		string? lastUsedTextSearchText;

		NumberSearchMode lastUsedNumberSearchMode;
		decimal? lastUsedNumberSearchNumber;

		EmptySearchMode lastUsedEmptySearchMode;

		/// <summary>
		/// Shows a cancel message and button if the search has takes more than a specified amount of time
		/// </summary>
		async void SearchCancelMsAsync(CancellationToken cancelToken)
		{
			try
			{
				await Task.Delay(WAIT_TIME_UNTIL_SHOW_CANCEL_MESSAGE_IN_MS, cancelToken);
				// The token is checked again in case cancellation arrived right as the delay
				// ended, so the indicator does not show after the search is over.
				if (!cancelToken.IsCancellationRequested)
					WpfUtil.SetVisibility(true, progressIndicatorControl);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Hides the cancel message and button
		/// </summary>
		void CancelMessage()
		{
			// This cancels the pending delay, so the indicator cannot appear once the search has
			// ended.
			cancelMsCts.Cancel();
			WpfUtil.SetVisibility(false, progressIndicatorControl);
		}

		CancellationTokenSource searchCts;
		CancellationTokenSource cancelMsCts; // Cts = Cancellation token source

		/// <summary>
		/// Localization
		/// </summary>
		protected string Localize(string key)
		{
			// A missing translation becomes empty text, and GuiStatus hides message controls whose
			// text is empty.
			return Localizer.Localize(this, key) ?? String.Empty;
		}

		#endregion

		#region Placement and size

		/// <summary>
		/// Sets location, placement and size last used
		/// </summary>
		void InitPlacementAndSize()
		{
			ConfigurationUtil.ReadWindowLocationAndSize(this, AppServices.Configuration.SearchDatasetWindowLocationAndSize);
		}

		/// <summary>
		/// Saves location, placement and size
		/// </summary>
		void SavePlacementAndSize()
		{
			ConfigurationUtil.SaveWindowLocationAndSize(this, AppServices.Configuration.SearchDatasetWindowLocationAndSize);
		}

		#endregion

		#region Redundant methods and properties

		public bool HasPendingChanges() => false;
		public double? GetOptionalHeight() => null;
		public double? GetOptionalWidth() => null;

		#endregion

	}

	/// <summary>
	/// The search modes
	/// </summary>
	enum SearchMode
	{
		[Description("Text")]
		Text,

		[Description("Number")]
		Number,

		[Description("Empty value")]
		Empty
	}

	/// <summary>
	/// The text search modes
	/// </summary>
	enum TextSearchMode
	{
		[Description("Contains")]
		Contains,

		[Description("Starts with")]
		StartsWith,

		[Description("Ends with")]
		EndsWith,

		[Description("Regular expression")]
		RegularExpression
	}

	/// <summary>
	/// The number search modes
	/// </summary>
	enum NumberSearchMode
	{
		[Description("Equals")]
		Equals,

		[Description("Less than")]
		LessThan,

		[Description("Greater than")]
		GreaterThan
	}

	/// <summary>
	/// The empty search modes
	/// </summary>
	enum EmptySearchMode
	{
		[Description("Empty values")]
		EmptyValues,

		[Description("Empty text")]
		EmptyText,

		[Description("Empty values or empty text")]
		EmptyValuesOrEmptyText,

		[Description("Whitespace")]
		Whitespace
	}
}

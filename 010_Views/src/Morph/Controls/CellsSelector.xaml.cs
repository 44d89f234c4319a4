/*
 * A WPF control that lets the user choose a set of cell values for one column, working in one of
 * two modes decided by whether a Dataset is held. With a dataset it shows a virtual check list
 * (chkselValues) of the column's unique values, driven by per-index callbacks into
 * CheckItemsSource, and check state is read from and written to _values. Without one it shows a
 * plain list (lstValues) of the chosen values, where highlighted rows can be removed. Initialize
 * stores column, format and data, then PrepareAndShowValues fills _values and _savedValues, may
 * await a data callback, builds the field and missing projections in PrepareValues and filters
 * them with GetValues. Filter text and the missing checkbox rerun ShowValues, and each run cancels
 * the previous one through the shared token sources. Edits set _valuesChanged, which
 * GetPropertyChanges reports against _savedValues until Apply clears it.
 */
namespace Morph.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Morph.CSContracts;
	using Morph.CSContracts.Interfaces;
	using Morph.CSContracts.Localization;
	using Morph.CSContracts.Logging;
	using Morph.CSContracts.Util;
	using Morph.FSContracts;
	using Morph.Utils;
	using Morph.Wpf.Common.Utils;

	/// <summary>
	/// Interaction logic for CellsSelector.xaml
	/// </summary>
	internal partial class CellsSelector : IDisposable
	{
		/// <summary>
		/// Working set of chosen cells, rebuilt from the input on each PrepareAndShowValues and
		/// then changed by check toggles, select or unselect all, and removal.
		/// </summary>
		private CellSet _values;

		#region cRroperties

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
		public bool AutoFocus { get; set; } = true;
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

		/// <summary>
		/// Null switches the control to list mode, since IsCalculated tests only this field.
		/// </summary>
		private Dataset _data;
		private ColumnFormat _format;
		/// <summary>
		/// Unique values of the column in the dataset; GetValues applies or clears its filter in
		/// place.
		/// </summary>
		private Projection<Cell>? _fieldValues;
		/// <summary>
		/// Chosen values that are not among the field's unique values; listed instead of
		/// _fieldValues when chkMissing is checked.
		/// </summary>
		private Projection<Cell>? _missingValues;

		private string _columnName = String.Empty;

		public bool IsCalculated { get { return _data != null; } }
		public bool IsGetDataError { get; private set; } = false;
		public CellSet Values { get { return _values; } }

		/// <summary>
		/// Chosen values that also appear in the current, possibly filtered, check list, in _values
		/// order; null when either collection is empty.
		/// </summary>
		private IEnumerable<Cell>? CheckedValues
		{
			get
			{
				if (!CheckItemsSource.IsEnumerableNullOrEmpty() && !_values.IsEnumerableNullOrEmpty())
				{
					return _values.Where(obj => CheckItemsSource.Contains(obj));
				}
				return null;
			}
		}

		/// <summary>
		/// Same test as CheckedValues without building the sequence; used by CanCopySelected.
		/// </summary>
		private bool HasCheckedValues
		{
			get
			{
				return !CheckItemsSource.IsEnumerableNullOrEmpty() && !_values.IsEnumerableNullOrEmpty() && _values.Any(obj => CheckItemsSource.Contains(obj));
			}
		}

		#endregion

		public CellsSelector()
		{
			InitializeComponent();

			// In the designer the check list callbacks are left unwired.
			if (WpfUtil.IsDesignMode())
				return;

			InitializeCallbacks();
		}

		#region cCellsSelector methods

		/// <summary>
		/// Use only only for views that don't require interactive data calculation, like BatchView.
		/// </summary>
		public void Initialize(CellSet values, MetaDataset? mds, string columnName, ColumnFormat format)
		{
			// A null MetaDataset gives null data, so this overload then runs in list mode.
			Dataset? data = mds?.Dataset;
			Initialize(values, data, columnName, format);
		}

		public void Initialize(CellSet values, Dataset data, string columnName, ColumnFormat format)
		{
			_data = data;
			_columnName = columnName;
			_format = format;

			PrepareAndShowValues(values);
		}

		/// <summary>
		/// Use this if the dataset may be recalulated before showing values.
		/// </summary>
		public void Initialize(CellSet values, Func<Task<Dataset>> GetDataCallback, string columnName, ColumnFormat format)
		{
			_columnName = columnName;
			_format = format;
			// IsCalculated stays false until the callback result is stored, so the first
			// visibility pass in PrepareAndShowValues shows the plain list panel;
			// HideProgressIndicator decides again once data has arrived.
			_data = null;

			PrepareAndShowValues(values, GetDataCallback);
		}

		public void Clear()
		{
			_columnName = String.Empty;
			_format = default;
			_data = null;
			lstValues.ItemsSource = null;
			// Going through the property also sets the check list's item count to zero and
			// refreshes it.
			CheckItemsSource = null;
		}
		#endregion

		#region Change detection support

		public void GetPropertyChanges(PropertyChangeCollector propertyChanges)
		{
			// Reports only after an edit since the last Apply, pairing the values as loaded with
			// the current ones.
			if (_valuesChanged && _savedValues != null)
				propertyChanges.AddRelationship(RepoConstants.CellRelValues, _savedValues, _values);
		}

		public void Apply()
		{
			// _savedValues is kept, so a later edit is still reported against the values as first
			// loaded.
			_valuesChanged = false;
		}
		#endregion

		/// <summary>
		/// Declared with new, so this reaches the filter box only when called through a
		/// CellsSelector reference.
		/// </summary>
		public new void Focus()
		{
			ctlFilter.Focus();
		}

		#region cChecked state

		/// <summary>
		/// The check list holds no items of its own; it asks for text, tooltip and check state by
		/// index, and each callback reads _checkItemsSource at that index.
		/// </summary>
		private void InitializeCallbacks()
		{
			chkselValues.GetItemTextCallback = GetItemText;
			chkselValues.GetFormattedTextCallback = GetItemFormattedText;
			chkselValues.GetToolTipCallback = GetItemToolTip;
			chkselValues.GetItemCheckedCallback = GetItemChecked;
			chkselValues.CheckedChangedCallback = HandleCheckedChanged;
		}

		/// <summary>
		/// Mnemonic markers are removed; normal values also lose line breaks, while error values
		/// lose the ConstantsCs.FormatError prefix instead.
		/// </summary>
		private string GetItemText(int index)
		{
			if (_checkItemsSource == null)
			{
				return String.Empty;
			}
			if (!ValidateIndex(index, nameof(GetItemText)))
			{
				return String.Empty;
			}
			Cell cellItem = _checkItemsSource[index];

			string text = cellItem.ToString().RemoveMnemonic();
			if (!cellItem.IsError)
			{
				return text.RemoveNewLines();
			}
			return text.RemoveIfStartsWith(ConstantsCs.FormatError);
		}

		/// <summary>
		/// Secondary text appears only for date or numeric formats, and only when
		/// ContractsUtil.GetCellText gives something other than the cell's own string; otherwise it
		/// is empty.
		/// </summary>
		private string GetItemFormattedText(int index)
		{
			if (_checkItemsSource == null)
			{
				return String.Empty;
			}
			if (!ValidateIndex(index, nameof(GetItemFormattedText)))
			{
				return String.Empty;
			}
			Cell cellItem = _checkItemsSource[index];
			if (!ContractsUtil.IsDateColumnFormat(_format) && !ContractsUtil.IsNumericColumnFormat(_format))
			{
				return String.Empty;
			}

			string formattedText = cellItem.ToString().RemoveMnemonic();
			string unformattedText = ContractsUtil.GetCellText(cellItem, _format, null).RemoveMnemonic();
			if (formattedText != unformattedText)
			{
				return unformattedText;
			}
			return String.Empty;
		}

		/// <summary>
		/// Only error cells get a tooltip, and it keeps the full text that GetItemText shortens.
		/// </summary>
		private string? GetItemToolTip(int index)
		{
			if (_checkItemsSource == null)
			{
				return null;
			}
			if (!ValidateIndex(index, nameof(GetItemToolTip)))
			{
				return null;
			}
			Cell cellItem = _checkItemsSource[index];

			if (!cellItem.IsError)
			{
				return null;
			}

			return cellItem.ToString().RemoveMnemonic();
		}

		/// <summary>
		/// Check state comes from membership in _values rather than from the row, so checks survive
		/// refiltering and rebuilding the list.
		/// </summary>
		private bool GetItemChecked(int index)
		{
			if (_checkItemsSource == null)
			{
				return false;
			}
			if (!ValidateIndex(index, nameof(GetItemChecked)))
			{
				return false;
			}
			Cell cellItem = _checkItemsSource[index];
			return _values.Contains(cellItem);
		}

		/// <summary>
		/// A toggle adds or removes the cell in _values, marks the values edited, raises
		/// SelectionChanged and refreshes the Selected count.
		/// </summary>
		private void HandleCheckedChanged(int index, bool isChecked)
		{
			if (_checkItemsSource == null)
			{
				return;
			}
			if (!ValidateIndex(index, nameof(HandleCheckedChanged)))
			{
				return;
			}
			Cell cellItem = _checkItemsSource[index];
			if (isChecked)
			{
				_values.Add(cellItem);
			}
			else
			{
				_values.Remove(cellItem);
			}
			_valuesChanged = true;
			OnSelectionChanged(EventArgs.Empty);
			ShowCount();
		}
		#endregion

		private void SetAutoFocus()
		{
			var parentWindow = Window.GetWindow(this);
			// Focus moves only when the window is active and the control visible, so an inactive
			// window or hidden control is left alone.
			if (parentWindow != null && parentWindow.IsActive && this.IsVisible)
			{
				ctlFilter.Focus();
			}
		}

		[SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "<Pending>")]
		private bool ValidateIndex(int index, string methodName)
		{
			// An index at or beyond Count logs a warning and returns false; with 5 items, index 5
			// is rejected and index 4 accepted.
			if (index > _checkItemsSource.Count - 1)
			{
				string warnMsg = $@"{nameof(CellsSelector)}.{methodName} index is too large for items source collection.";
				Loggers.Ui.Warning(warnMsg);
				return false;
			}
			return true;
		}

		#region cProgress indicator
		/// <summary>
		/// The 50 ms delay means work that finishes sooner never shows the indicator, because
		/// HideProgressIndicator cancels this token first. Errors are swallowed since async void
		/// has no caller to receive them.
		/// </summary>
		private async void ShowProgressIndicator(CancellationToken token, bool hideFilter)
		{
			try
			{
				await Task.Delay(50, token);

				if (!token.IsCancellationRequested)
				{
					WpfUtil.SetVisibility(true, ctlProgress);
					WpfUtil.SetVisibility(false, bdrChkSel, pnlValues, grdCount);
					if (hideFilter)
					{
						// The initial load hides links and filter too; refiltering keeps them so
						// typing can continue.
						WpfUtil.SetVisibility(false, pnlLinks, gridFilter);
					}
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception) {/* whatever so long it doesn't stop the show */}
		}

		private void HideProgressIndicator()
		{
			// Cancelling stops an indicator that is still waiting, then panels are restored for
			// the current mode, with links and filter shown again in both.
			_ctsProgress.Cancel();
			WpfUtil.SetVisibility(false, ctlProgress);

			if (IsCalculated)
			{
				WpfUtil.SetVisibility(true,bdrChkSel, grdCount, pnlLinks, gridFilter);
				WpfUtil.SetVisibility(false, pnlValues);
			}
			else
			{
				WpfUtil.SetVisibility(true, pnlValues, grdCount, pnlLinks, gridFilter);
				WpfUtil.SetVisibility(false, bdrChkSel);
			}
		}
		#endregion

		#region cEvent handling code

		private async void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Each keystroke reruns ShowValues, which cancels the pass started by the previous
				// keystroke.
				await ShowValues();
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		private void lnkSelectAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SelectUnselect(true);
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		private void lnkUnselectAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SelectUnselect(false);
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		private async void chkMissing_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				await ShowValues();
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		private void lstValues_SelectionChanged(object sender, SelectionChangedEventArgs e) { SetRemoveButtonAvailability(); }

		/// <summary>
		/// The highlighted rows are removed from _values, not from the list; lstValues shows a
		/// separate filtered list, so enumerating SelectedItems is not disturbed.
		/// </summary>
		private async void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			//do removal of items without getting selected indexes again, so multi-unselect works
			int index = lstValues.SelectedIndex;
			foreach (var item in lstValues.SelectedItems)
			{
				Cell cellValue = (Cell)item;
				_values.Remove(cellValue);
			}
			_valuesChanged = true;
			OnSelectionChanged(EventArgs.Empty);
			//hightlight the next item, wherever it is after refreshing, and show the filtered values
			await ShowValues();
			// Keeps the highlight at the same position, clamped to the last row; removing row 4 of
			// 5 leaves 4 rows and highlights index 3, and an empty list gives -1, no highlight.
			lstValues.SelectedIndex = (index <= lstValues.Items.Count - 1) ? index : lstValues.Items.Count - 1;
		}
		#endregion

		public event EventHandler? SelectionChanged;

		private async void PrepareAndShowValues(CellSet values, Func<Task<Dataset>>? GetDataCallback = null)
		{
			try
			{
				Cancel();

				// With no column nothing is shown, though any running work has already been
				// cancelled.
				if (String.IsNullOrEmpty(_columnName)) return;

				Mouse.OverrideCursor = Cursors.Wait;

				WpfUtil.SetVisibility(true, pnlLinks, gridFilter, grdCount);
				WpfUtil.SetVisibility(IsCalculated, bdrChkSel);
				WpfUtil.SetVisibility(!IsCalculated, pnlValues);

				// Handlers are detached while the box is reset, so resetting it does not start
				// ShowValues.
				chkMissing.Checked -= new RoutedEventHandler(chkMissing_CheckedUnchecked);
				chkMissing.Unchecked -= new RoutedEventHandler(chkMissing_CheckedUnchecked);
				chkMissing.IsChecked = false;
				chkMissing.Checked += new RoutedEventHandler(chkMissing_CheckedUnchecked);
				chkMissing.Unchecked += new RoutedEventHandler(chkMissing_CheckedUnchecked);

				CreateTokenSources();
				ShowProgressIndicator(_ctsProgress.Token, true);

				// Read on the UI thread before the background work begins.
				string filter = ctlFilter.Text;
				IEnumerable<Cell>? items = null;
				IsGetDataError = false;
				try
				{
					await TaskUtil.AddCancellationAndRun(async () =>
					{
						_values = new CellSet(values);
						// Baseline for GetPropertyChanges, built before any edit is possible.
						_savedValues = new CellSet(_values);
						if (GetDataCallback != null)
						{
							try
							{
								Dataset data = await GetDataCallback();
								_data = data;
							}
							catch (Exception ex)
							{
								// On failure _data keeps the value it had before the call, the
								// indicator is hidden and GetDataError raised on the UI thread,
								// and preparation continues.
								IsGetDataError = true;
								Dispatcher.Invoke(() =>
								{
									HideProgressIndicator();
									OnGetDataError(ex.Message);
								});
							}
						}
						PrepareValues(_cts.Token);
						items = GetValues(false, filter, _cts.Token);
					}, _cts.Token, TaskCreationOptions.None, 0);
				}
				catch (AggregateException) { Mouse.OverrideCursor = null; return; }
				catch (OperationCanceledException) { Mouse.OverrideCursor = null; return; }

				// In list mode _missingValues is null, so the missing checkbox stays hidden.
				WpfUtil.SetVisibility(!_missingValues.IsEnumerableNullOrEmpty(), pnlMissing);

				SetCheckItemsSource(items!);

				HideProgressIndicator();
				Mouse.OverrideCursor = null;
				if (AutoFocus)
				{
					SetAutoFocus();
				}

				// PrepareAndShowValuesCompleted is not raised after a data error.
				if (!IsGetDataError)
				{
					OnPrepareAndShowValuesCompleted(EventArgs.Empty);
				}
			}
			catch (Exception ex) { Global.HandleException(ex); }
		}

		/// <summary>
		/// Refilters on a background task using the current filter text and missing state, after
		/// cancelling any earlier pass.
		/// </summary>
		private async Task ShowValues()
		{
			Cancel();

			CreateTokenSources();
			ShowProgressIndicator(_ctsProgress.Token, false);

			// The nullable IsChecked is read as two-state.
			bool showMissing = chkMissing.IsChecked!.Value;
			string filter = ctlFilter.Text;

			IEnumerable<Cell>? items = null;
			CancellationToken token = _cts!.Token;
			try
			{
				items = await Task.Factory.StartNew(() =>
					GetValues(showMissing, filter, token),
					token);
			}
			catch (AggregateException) { return; }
			catch (OperationCanceledException) { return; }

			// A newer call may cancel after GetValues returns; the stale result is dropped so it
			// cannot overwrite the newer one.
			if (token.IsCancellationRequested) return;

			SetCheckItemsSource(items!);

			HideProgressIndicator();
			ctlFilter.Focus();
		}

		private void SetCheckItemsSource(IEnumerable<Cell> values)
		{
			if (IsCalculated)
			{
				// The cast relies on the sequence from GetValues being an IList<Cell>.
				CheckItemsSource = (values != null) ? (IList<Cell>)values : null;
				lstValues.ItemsSource = null;
			}
			else
			{
				//list view
				lstValues.ItemsSource = values;
				CheckItemsSource = null;
				SetRemoveButtonAvailability();
			}
			ShowCount();
		}

		// filter and return the collections for the list view
		private IEnumerable<Cell>? GetValues(bool showMissing, string filter, CancellationToken token)
		{
			filter = filter.ToLower();
			IEnumerable<Cell>? items = null;

			Projection<Cell>? projCells;
			if (IsCalculated)
			{
				projCells = (showMissing) ? _missingValues : _fieldValues;
				if (projCells != null)
				{
					if (!String.IsNullOrEmpty(filter))
						projCells.ApplyFilter(b => b.ToString().ToLower().Contains(filter), token);
					else
						projCells.ClearFilter();
					items = projCells;
				}
			}
			else
			{
				if (_values != null)
				{
					List<Cell> filteredItems = [];
					foreach (var coll in _values)
					{
						if (token.IsCancellationRequested)
						{
							return null;
						}
						if (coll.ToString().ToLower().Contains(filter))
						{
							filteredItems.Add(coll);
						}
					}
					items = filteredItems;
				}
			}
			return items;
		}

		/// <summary>
		/// Example: chosen {A, B, X} and unique values {A, B, C} give missing {X}. If the field is
		/// absent every chosen value counts as missing, and in list mode both projections are null.
		/// </summary>
		private void PrepareValues(CancellationToken token)
		{
			if (IsCalculated)
			{
				var fieldOption = _data!.FindField(_columnName);
				if (fieldOption.IsSome())
				{
					var field = fieldOption.Value;
					_fieldValues = new Projection<Cell>(field.GetUniqueValues(token));
					if (_values!.Count > 0)
					{
						var setInSet = new CellSet((IList<Cell>)_fieldValues);
						// The unique values are put into a CellSet so each membership test in the
						// parallel query is a set lookup.
						var filtered = _values.AsParallel().Where(b => !setInSet.Contains(b)).ToArray();
						_missingValues = new Projection<Cell>(filtered);
					}
					else
					{
						_missingValues = new Projection<Cell>([]);
					}
				}
				else
				{
					_fieldValues = null;
					_missingValues = new Projection<Cell>([.. _values]);
				}
			}
			else
			{
				_fieldValues = null;
				_missingValues = null;
			}
		}
		#region cWPF Controls Helpers

		/// <summary>
		/// The setter gives the check list its item count and fully refreshes it.
		/// </summary>
		private IList<Cell>? CheckItemsSource 
		{
			get { return _checkItemsSource; }
			set 
			{ 
				_checkItemsSource = value; 
				this.chkselValues.ItemCount = (_checkItemsSource == null) ? 0 : _checkItemsSource.Count;
				this.chkselValues.RefreshScreen(true);
			} 
		}

		/// <summary>
		/// Check or uncheck all values.
		/// </summary>
		private void SelectUnselect(bool select)
		{
			// Only the items now listed, possibly filtered, are changed; chosen values outside the
			// filter are kept. Events fire only if something changed.
			if (IsCalculated)
			{
				bool valuesChanged = false;
				if (CheckItemsSource != null)
				{
					Mouse.OverrideCursor = Cursors.Wait;
					for (int i = 0; i <= CheckItemsSource.Count - 1; i++)
					{
						Cell cellItem = CheckItemsSource[i];
						bool wasChecked = _values.Contains(cellItem);

						if (select && !wasChecked)
						{
							_values.Add(cellItem);
							valuesChanged = true;
						}

						if (!select && wasChecked)
						{
							_values.Remove(cellItem);
							valuesChanged = true;
						}
					}
					Mouse.OverrideCursor = null;
				}
				if (valuesChanged)
				{
					chkselValues.RefreshScreen();
					ShowCount();
					_valuesChanged = true;
					OnSelectionChanged(EventArgs.Empty);
				}
			}
			else
			{
				// List mode only highlights rows for removal; _values is untouched.
				if (select)
				{
					lstValues.SelectAll();
				}
				else
				{
					lstValues.UnselectAll();
				}
			}
		}

		private void ShowCount()
		{
			// Selected counts chosen values; Count, shown only in check mode, counts listed items.
			tbSelected.Text = Localizer.Localize("Selected") + ((_values == null) ? "0" : _values.Count.ToString());
			if (IsCalculated)
			{
				tbCount.Text = Localizer.Localize("Count") + ((CheckItemsSource == null) ? "0" : CheckItemsSource.Count.ToString());
			}
			WpfUtil.SetVisibility(IsCalculated, tbCount);
		}

		private void SetRemoveButtonAvailability()
		{
			btnRemove.IsEnabled = (lstValues.SelectedItems.Count > 0);
		}
		#endregion

		#region cCancellation management

		/// <summary>
		/// _cts cancels data work and _ctsProgress a pending progress indicator; both are replaced
		/// on each load or refilter.
		/// </summary>
		private CancellationTokenSource? _cts;
		private CancellationTokenSource? _ctsProgress;

		private void CreateTokenSources()
		{
			// Earlier work is cancelled before the sources are replaced, so it can no longer be
			// reached through them.
			Cancel();
			_cts = new CancellationTokenSource();
			_ctsProgress = new CancellationTokenSource();
		}

		private void Cancel()
		{
			_cts?.Cancel();
			_ctsProgress?.Cancel();
		}

		public void Dispose()
		{
			// Only pending work is cancelled.
			Cancel();
		}
		#endregion

		#region cCheckedValues conversion

		private IList<Cell>? _checkItemsSource;
		/// <summary>
		/// Set by every edit path and cleared by Apply.
		/// </summary>
		private bool _valuesChanged;
		private CellSet? _savedValues;
		#endregion

		#region Event handling

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			SelectionChanged?.Invoke(this, e);
		}
		#endregion

		public event EventHandler? PrepareAndShowValuesCompleted;

		protected virtual void OnPrepareAndShowValuesCompleted(EventArgs e)
		{
			PrepareAndShowValuesCompleted?.Invoke(this, e);
		}

		public event StringEventHandler? GetDataError;

		protected virtual void OnGetDataError(StringEventArgs e)
		{
			GetDataError?.Invoke(this, e);
		}

		protected virtual void OnGetDataError(string msg)
		{
			OnGetDataError(new StringEventArgs(msg));
		}

		public void SetListHeight(int value)
		{
			// The same fixed height is given to the check list, progress indicator and plain list,
			// so switching between them keeps the layout steady.
			bdrChkSel.Height = value;
			ctlProgress.Height = value;
			pnlValues.Height = value;
		}

		public void SetListAutoSize()
		{
			// A star row with a NaN border height lets the check list fill the space the row gets.
			rowCellsSelector.Height = new GridLength(1, GridUnitType.Star);
			bdrChkSel.Height = Double.NaN;
		}

		public void SetProgressText(string text)
		{
			ctlProgress.Text = text;
		}

		private void mnuCopy_Opened(object sender, RoutedEventArgs e)
		{
			WpfUtil.EnableControls(CanCopyAll, mnuCopyAll);
			WpfUtil.EnableControls(CanCopySelected, mnuCopySelected);
		}

		private void mnuCopyAll_Click(object sender, RoutedEventArgs e)
		{
			CopyAll();
		}

		private void mnuCopySelected_Click(object sender, RoutedEventArgs e)
		{
			CopySelected();
		}

		/// <summary>
		/// List mode copies every chosen value; check mode copies the listed, possibly filtered,
		/// items.
		/// </summary>
		private bool CanCopyAll
		{
			get
			{
				if (!IsCalculated)
				{
					return !_values.IsEnumerableNullOrEmpty();
				}
				else
				{
					return !CheckItemsSource.IsEnumerableNullOrEmpty();
				}
			}
		}

		private bool CanCopySelected
		{
			get
			{
				if (!IsCalculated)
				{
					return !lstValues.SelectedItems.IsListNullOrEmpty();
				}
				else
				{
					return (HasCheckedValues);
				}
			}
		}

		private void CopyAll()
		{
			if (IsCalculated)
			{
				ClipboardHelper.CopyListToClipboard(CheckItemsSource, Window.GetWindow(this));
			}
			else
			{
				ClipboardHelper.CopyListToClipboard(_values, Window.GetWindow(this));
			}
		}

		/// <summary>
		/// Check mode copies checked values among the listed items; list mode copies the
		/// highlighted rows.
		/// </summary>
		private void CopySelected()
		{
			if (IsCalculated)
			{
				ClipboardHelper.CopyListToClipboard(CheckedValues, Window.GetWindow(this));
			}
			else
			{
				ClipboardHelper.CopyListToClipboard(lstValues.SelectedItems.Cast<Cell>(), Window.GetWindow(this));
			}
		}
	}
}

/*
 * Lets the user choose which distinct values of one dataset column are replaced, and with what
 * text, by editing a ReplaceSet keyed by Cell. Initialize stores the dataset and column, then
 * PrepareAndShowValues copies the incoming set on a background task, loads the column's unique
 * values and the selected keys missing from them, and feeds the result to the virtual list
 * ctlValues, which reads rows back through index-based callbacks. Filter text and the missing-only
 * check box rerun ShowValues, which swaps in a filtered source. Check, edit and remove callbacks
 * move entries between _values and _removedValues, set _valuesChanged and raise PropertyChanged.
 * Apply makes the current set the baseline, Revert restores it, and GetPropertyChanges reports the
 * old and new sets.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Actions;
/// <summary>
/// Interaction logic for ReplaceSetControl.xaml
/// </summary>
internal partial class ReplaceSetControl : UserControl
{
    #region [ Fields ]

    /// <summary>
    /// Working selection: each checked cell maps to its replacement text.
    /// </summary>
    private ReplaceSet _values;
    /// <summary>
    /// Non-null only when Initialize got a metadataset; IsCalculated tests exactly this.
    /// </summary>
    private Dataset _data;
    /// <summary>
    /// Unique values of the column as a filterable projection; null when there is no dataset or the
    /// column is not found.
    /// </summary>
    private Projection<Cell> _fieldValues;
    /// <summary>
    /// Selected keys absent from the column's unique values, listed when the missing-only box is
    /// checked.
    /// </summary>
    private Projection<Cell> _missingValues;
    private string _columnName = string.Empty;
    /// <summary>
    /// Set by every edit callback and cleared by Apply and Revert; GetPropertyChanges reports
    /// nothing while it is false.
    /// </summary>
    private bool _valuesChanged;
    /// <summary>
    /// Baseline copied at load and at each Apply; Revert restores it and GetPropertyChanges reports
    /// it as the old value.
    /// </summary>
    private ReplaceSet _savedValues;
    /// <summary>
    /// Unchecked or removed entries keep their replacement text here, so ticking the row again
    /// brings the text back; reset by Initialize, Apply and Revert.
    /// </summary>
    private ReplaceSet _removedValues;
    private IList<Cell> _checkItemsSource;
    /// <summary>
    /// _cts cancels data loading and filtering; _ctsProgress cancels the delayed progress
    /// indicator. Both are replaced on every load.
    /// </summary>
    private CancellationTokenSource _cts;
    private CancellationTokenSource _ctsProgress;

    #endregion

    #region [ Constructors ]

    public ReplaceSetControl()
    {
        InitializeComponent();
        // Callbacks are wired only at runtime, so the designer shows the list without data access.
        if (!WpfUtil.IsDesignMode())
        {
            InitializeCallbacks();
        }
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Occurs when a property is changed
    /// </summary>
    public event EventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event
    /// </summary>
    /// <param name="e">Event arguments</param>
    protected virtual void OnPropertyChanged(EventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    /// <summary>
    /// The list holds no items itself, so setting the source pushes its count to ctlValues and
    /// refreshes it; e.g. a source of 120 cells gives ItemCount 120 and rows 0 to 119 are requested
    /// through the callbacks.
    /// </summary>
    private IList<Cell> CheckItemsSource
    {
        get
        {
            return _checkItemsSource;
        }
        set
        {
            _checkItemsSource = value;
            ctlValues.ItemCount = _checkItemsSource == null ? 0 : _checkItemsSource.Count;
            ctlValues.Refresh(true);
        }
    }

    private void ShowCount()
    {
        // N0 adds group separators, e.g. 12345 is shown as 12,345.
        tbSelected.Text = Localizer.Localize("Values selected:") + (_values == null ? "n/a" : _values.Count.ToString("N0"));
        // The available count only has meaning with a dataset, so its text block is hidden
        // otherwise.
        if (IsCalculated)
        {
            tbCount.Text = Localizer.Localize("Distinct values available:") + (CheckItemsSource == null ? "n/a" : CheckItemsSource.Count.ToString("N0"));
        }
        WpfUtil.SetVisibility(IsCalculated, tbCount);
    }

    private bool IsCalculated
    {
        get
        {
            return _data != null;
        }
    }

    /// <summary>
    /// Gets the values
    /// </summary>
    public ReplaceSet Values
    {
        get
        {
            return _values;
        }
    }

    #endregion

    #region [ Methods ]

    #region [ Public Methods ]

    /// <summary>
    /// Initializes the values
    /// </summary>
    /// <param name="values">Values</param>
    /// <param name="mds">Metadataset</param>
    /// <param name="columnName">Column name</param>
    public void Initialize(ReplaceSet values, MetaDataset mds, string columnName)
    {
        // A null metadataset leaves _data null, putting the control in limited mode where only
        // keys already in the set are listed.
        _data = mds?.Dataset;
        _columnName = columnName;
        _removedValues = new ReplaceSet();
        PrepareAndShowValues(values);
    }

    /// <summary>
    /// Collects the property changes
    /// </summary>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Nothing has been loaded yet, so there is no baseline to compare against.
        if (_savedValues == null)
        {
            return;
        }
        if (_valuesChanged)
        {
            const int val = 548604610; // Values
            // Adds the baseline and the current set as the old and new value of one change.
            propertyChanges.AddItem(ResourceStrings.ResolveString(val), _savedValues, _values);
        }
    }

    /// <summary>
    /// Applies changes
    /// </summary>
    public void Apply()
    {
        _valuesChanged = false;
        // Remembered texts are dropped, so rows ticked after applying start with empty replacement
        // text.
        _removedValues = new ReplaceSet();
        if (_values != null)
        {
            _savedValues = new ReplaceSet(_values);
        }
    }

    /// <summary>
    /// Reverts changes
    /// </summary>
    public void Revert()
    {
        // A copy is taken so that later edits leave the baseline intact; UpdateView then redraws
        // rows against the restored set.
        _values = new ReplaceSet(_savedValues);
        _removedValues = new ReplaceSet();
        ctlValues.UpdateView();
        _valuesChanged = false;
    }

    /// <summary>
    /// Focuses the control
    /// </summary>
    public void Focus()
    {
        ctlFilter.Focus();
    }

    /// <summary>
    /// Creates the token sources
    /// </summary>
    private void CreateTokenSources()
    {
        // Cancels any running load and any pending indicator first, so stale work stops and its
        // results are discarded instead of overwriting the new ones.
        Dispose();
        _cts = new CancellationTokenSource();
        _ctsProgress = new CancellationTokenSource();
    }

    /// <summary>
    /// Disposes the object
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _ctsProgress?.Cancel();
    }

    #endregion

    #region [ Private Methods ]

    private void InitializeCallbacks()
    {
        ctlValues.GetItemTextCallback = GetItemText;
        ctlValues.GetReplacementValueCallback = GetReplacementValue;
        ctlValues.GetItemToolTipCallback = GetItemToolTip;
        ctlValues.GetItemCheckedCallback = GetItemChecked;
        ctlValues.CheckedChangedCallback = HandleCheckedChanged;
        ctlValues.ReplacementValueChangedCallback = HandleReplacementValueChanged;
        ctlValues.ItemRemovedCallback = HandleItemRemoved;
    }

    /// <summary>
    /// Error cells show a localized placeholder; other values have mnemonic markers and line breaks
    /// stripped so each fits on one row.
    /// </summary>
    private string GetItemText(int index)
    {
        const int val = 548637386; // <undefined value>
        if (_checkItemsSource == null)
        {
            return string.Empty;
        }
        if (!ValidateIndex(index, nameof(GetItemText)))
        {
            return string.Empty;
        }
        Cell value = _checkItemsSource[index];
        if (value.IsError)
        {
            return Localizer.Localize(ResourceStrings.ResolveString(val));
        }
        return _checkItemsSource[index].ToString().RemoveMnemonic().RemoveNewLines();
    }

    private string GetReplacementValue(int index)
    {
        if (_checkItemsSource == null)
        {
            return string.Empty;
        }
        if (!ValidateIndex(index, nameof(GetReplacementValue)))
        {
            return string.Empty;
        }
        Cell key = _checkItemsSource[index];
        // Unchecked rows fall back to their remembered text, so they still show what was typed
        // before unchecking.
        if (_values.ContainsKey(key))
        {
            return _values[key];
        }
        if (_removedValues.ContainsKey(key))
        {
            return _removedValues[key];
        }
        return string.Empty;
    }

    /// <summary>
    /// Only error cells get a tooltip, carrying the error text; null means no tooltip.
    /// </summary>
    private string GetItemToolTip(int index)
    {
        if (_checkItemsSource == null)
        {
            return null;
        }
        if (!ValidateIndex(index, nameof(GetItemToolTip)))
        {
            return null;
        }
        Cell value = _checkItemsSource[index];
        if (value.IsError)
        {
            return value.ToString().RemoveMnemonic();
        }
        return null;
    }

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
        Cell key = _checkItemsSource[index];
        // A row is checked exactly when its cell is a key of the working set.
        return _values.ContainsKey(key);
    }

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
        Cell key = _checkItemsSource[index];
        if (isChecked)
        {
            // Text kept in _removedValues is copied back on a new tick; otherwise the replacement
            // starts empty.
            string str = _removedValues.ContainsKey(key) ? _removedValues[key] : string.Empty;
            _values.Add(key, str);
            if (_removedValues.ContainsKey(key))
            {
                _removedValues.Remove(key);
            }
        }
        else
        {
            // Unchecking moves the entry and its text into _removedValues instead of discarding
            // it.
            string str = _values[key];
            _values.Remove(key);
            _removedValues.Add(key, str);
        }
        _valuesChanged = true;
        OnPropertyChanged(EventArgs.Empty);
        ShowCount();
    }

    private void HandleReplacementValueChanged(int index, string value)
    {
        if (_checkItemsSource == null)
        {
            return;
        }
        if (!ValidateIndex(index, nameof(HandleReplacementValueChanged)))
        {
            return;
        }
        Cell key = _checkItemsSource[index];
        // Text typed into an unchecked row is not stored, but the change is still flagged.
        if (_values.ContainsKey(key))
        {
            _values[key] = value;
        }
        _valuesChanged = true;
        OnPropertyChanged(EventArgs.Empty);
    }

    private void HandleItemRemoved(int index)
    {
        if (_checkItemsSource == null)
        {
            return;
        }
        if (!ValidateIndex(index, nameof(HandleItemRemoved)))
        {
            return;
        }
        // Removal drops the row from the list source, not just the check; reassigning
        // CheckItemsSource updates ItemCount and refreshes. The entry's text is kept in
        // _removedValues.
        Cell key = _checkItemsSource[index];
        string str = _values[key];
        _values.Remove(key);
        _removedValues.Add(key, str);
        _checkItemsSource.Remove(key);
        CheckItemsSource = _checkItemsSource;
        _valuesChanged = true;
        OnPropertyChanged(EventArgs.Empty);
        ShowCount();
    }

    private bool ValidateIndex(int index, string methodName)
    {
        const int val = 548637283; // Invalid index, the value was not found, method: {0}
        // An index past the last item, e.g. 10 with 10 items, is logged as a warning and makes the
        // caller return its default.
        if (index > _checkItemsSource.Count - 1)
        {
            string message = string.Format(Localizer.Localize(ResourceStrings.ResolveString(val)), methodName);
            Loggers.App.Warning(message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Waits 50 ms before showing the spinner, so a load that finishes sooner cancels the token
    /// first and the list never flickers. The cancelled delay throws OperationCanceledException;
    /// all exceptions are swallowed because nothing awaits this async void method.
    /// </summary>
    private async void ShowProgressIndicator(CancellationToken token, bool hideFilter)
    {
        try
        {
            await Task.Delay(50, token);
            if (!token.IsCancellationRequested)
            {
                WpfUtil.SetVisibility(true, ctlProgress);
                WpfUtil.SetVisibility(false, bdrValues, grdCount);
                if (hideFilter)
                {
                    WpfUtil.SetVisibility(false, gridFilter);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
    }

    private void HideProgressIndicator()
    {
        WpfUtil.SetVisibility(false, ctlProgress);
        // Also restores the filter row, which the initial load hides.
        WpfUtil.SetVisibility(true, bdrValues, grdCount, gridFilter);
    }

    private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            ShowValues();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    private void chkMissing_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        try
        {
            ShowValues();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    private async void PrepareAndShowValues(ReplaceSet values)
    {
        // With an empty column name nothing is loaded and the view keeps its current state.
        if (!string.IsNullOrEmpty(_columnName))
        {
            Mouse.OverrideCursor = Cursors.Wait;
            WpfUtil.SetVisibility(true, gridFilter, grdCount);
            WpfUtil.SetVisibility(true, bdrValues);
            ctlValues.IsLimitedMode = !IsCalculated;
            // Handlers are detached while the box is reset, so the reset does not start ShowValues
            // alongside the load started here.
            chkMissing.Checked -= chkMissing_CheckedUnchecked;
            chkMissing.Unchecked -= chkMissing_CheckedUnchecked;
            chkMissing.IsChecked = false;
            chkMissing.Checked += chkMissing_CheckedUnchecked;
            chkMissing.Unchecked += chkMissing_CheckedUnchecked;
            CreateTokenSources();
            ShowProgressIndicator(_ctsProgress.Token, true);
            // Filter text is read on the UI thread before the work moves to the background.
            string filter = ctlFilter.Text;

            IEnumerable<Cell> filteredValues = null;
            try
            {
                await TaskUtil.AddCancellationAndRun(() =>
                {
                    // Copying the set, the baseline and computing values all run in the background
                    // task, so large columns do not block the UI.
                    CancellationToken token = _cts.Token;
                    _values = new ReplaceSet(values);
                    _savedValues = new ReplaceSet(_values);
                    PrepareValues(token);
                    filteredValues = GetValues(false, filter, token);
                }, _cts.Token);
            }
            catch (AggregateException)
            {
                // A cancelled or failed load restores only the cursor and leaves the list
                // untouched.
                Mouse.OverrideCursor = null;
                return;
            }
            catch (OperationCanceledException)
            {
                Mouse.OverrideCursor = null;
                return;
            }
            // The missing-only option is offered only when some selected keys are absent from the
            // column.
            WpfUtil.SetVisibility(_missingValues != null && _missingValues.Length > 0, pnlMissing);
            SetCheckItemsSource(filteredValues);
            // Cancelling here stops an indicator still inside its 50 ms delay from appearing over
            // the results.
            _ctsProgress.Cancel();
            HideProgressIndicator();
            Mouse.OverrideCursor = null;
        }
    }

    private async void ShowValues()
    {
        CreateTokenSources();
        ShowProgressIndicator(_ctsProgress.Token, false);
        bool missingOnly = chkMissing.IsChecked.Value;
        string filter = ctlFilter.Text;
        var token = _cts.Token;
        IEnumerable<Cell> filteredValues = null;
        try
        {
            // The token is not passed to StartNew, so a superseded run still finishes; its result
            // is discarded by the token check below.
            filteredValues = await Task.Factory.StartNew(() => GetValues(missingOnly, filter, token));
        }
        catch (AggregateException)
        {
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        if (token.IsCancellationRequested)
        {
            return;
        }
        SetCheckItemsSource(filteredValues);
        _ctsProgress.Cancel();
        HideProgressIndicator();
        ctlFilter.Focus();
    }

    private void SetCheckItemsSource(IEnumerable<Cell> values)
    {
        CheckItemsSource = values != null ? (IList<Cell>)values : null;
        ShowCount();
    }

    /// <summary>
    /// Matching is case-insensitive substring by lower-casing both sides, e.g. filter "ab" matches
    /// "CAB". With a dataset the chosen projection is filtered in place and returned as the source;
    /// an empty filter clears it. Without one a new list is built from the set's keys, and null is
    /// returned on cancellation.
    /// </summary>
    private IEnumerable<Cell> GetValues(bool showMissing, string filter, CancellationToken token)
    {
        filter = filter.ToLower();
        IEnumerable<Cell> filteredValues = null;
        if (IsCalculated)
        {
            Projection<Cell> values = showMissing ? _missingValues : _fieldValues;
            if (values != null)
            {
                if (!string.IsNullOrEmpty(filter))
                {
                    values.ApplyFilter(x => x.ToString().ToLower().Contains(filter), token);
                }
                else
                {
                    values.ClearFilter();
                }
                filteredValues = values;
            }
        }
        else
        {
            if (_values != null)
            {
                List<Cell> items = new List<Cell>();
                foreach (var item in _values.Keys)
                {
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                    if (item.ToString().ToLower().Contains(filter))
                    {
                        items.Add(item);
                    }
                }
                filteredValues = items;
            }
        }
        return filteredValues;
    }

    private void PrepareValues(CancellationToken token)
    {
        if (IsCalculated)
        {
            // Column found: unique values become _fieldValues and missing keys are computed in
            // parallel against a hash set; e.g. column {A, B} with selection {B, C} gives missing
            // {C}. Column not found: every selected key counts as missing. No dataset: both stay
            // null and GetValues lists the set's keys.
            var option = _data.FindField(_columnName);
            if (option.IsSome())
            {
                var values = option.Value.GetUniqueValues(token);
                _fieldValues = new Projection<Cell>(values);
                if (_values != null && _values.Count > 0)
                {
                    HashSet<Cell> dataFieldValues = new HashSet<Cell>(values);
                    Cell[] missingValues = _values
                        .AsParallel()
                        .Where(x => !dataFieldValues.Contains(x.Key))
                        .Select(item => item.Key)
                        .ToArray();
                    _missingValues = new Projection<Cell>(missingValues);
                    return;
                }
                // With no selected keys the missing projection is empty, so pnlMissing is hidden.
                _missingValues = new Projection<Cell>(Array.Empty<Cell>());
                return;
            }
            _fieldValues = null;
            _missingValues = new Projection<Cell>(_values.Select(x => x.Key).ToArray());
            return;
        }
        _fieldValues = null;
        _missingValues = null;
    }

    #endregion

    #endregion
}

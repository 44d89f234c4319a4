/*
 * Previews which distinct values of a column remain when a "contains" search filter keeps or
 * removes the matching rows, and turns the settings into a search filter action. Each preview
 * cancels the one before it and runs the search on a background task. Only a run whose token is
 * still uncancelled copies its results into _field and _uniqueValues. The grid reads those fields
 * through GetCellTextAlignmentColor to draw its rows. A progress indicator appears only if a run
 * lasts longer than 100 ms. Apply records the current text and mode and raises FilterApplied.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls.CellSelectors;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Morph.Workflow.FilterProfileColumn;

/// <summary>
/// Interaction logic f√ºr SearchFilterControl.xaml
/// </summary>
internal partial class SearchFilterControl : UserControl, IFilterHost
{
  private string _columnName = string.Empty;
  private MetaDataset _mds;
  private ColumnFormat _columnFormat;
  private Field _field;
  /// <summary>
  /// Distinct values of the filtered column, indexed by grid row. Replaced only when a preview
  /// finishes without being superseded.
  /// </summary>
  private Cell[] _uniqueValues;

  /// <summary>
  /// _cts stops a running search. _ctsProgress stops the delayed showing of the progress indicator.
  /// Both are replaced on every search.
  /// </summary>
  CancellationTokenSource _cts;
  CancellationTokenSource _ctsProgress;


  #region Constructor(s)

  public SearchFilterControl()
  {
    InitializeComponent();
    // The grid pulls its cell text, alignment and brushes from this callback instead of holding
    // the data itself.
    grdValues.SetCellStyleProvider(GetCellTextAlignmentColor);
  }

  #endregion

  #region ShowData()

  public void ShowData(ActionBase action, string columnName)
  {
    _mds = action.FirstOutput;
    _columnName = columnName;

    InitializeDataGrid();

    ShowValuesAsync();
  }

  void InitializeDataGrid()
  {
    grdValues.ApplyOptions(true, true);

    grdValues.Columns.Add(new DataGridColumn(_columnName));

    _columnFormat = ContractsUtil.GetColumnFormat(_mds, _columnName);

    // Date formats get a second column showing the value formatted by the column format. The first
    // column shrinks from 220 to 110, so both fit in about the same width.
    if (ContractsUtil.IsDateColumnFormat(_columnFormat))
    {
      grdValues.Columns.Add(new DataGridColumn("ORIG_VALUE", 100));
      grdValues.Columns[0].Width = 110;
    }
    else
    {
      grdValues.Columns[0].Width = 220;
    }
  }

  async void ShowValuesAsync()
  {
    // Cancelling first makes an older run that is still in progress return at the token check
    // below instead of overwriting the newer results.
    Cancel();

    // With no column, no search text or an uncalculated dataset, the grid is emptied and the count
    // shows 0.
    if (string.IsNullOrEmpty(_columnName) || string.IsNullOrEmpty(SearchString) || !MetaDataset.IsCalculated(_mds))
    {
      grdValues.SetRowCount(0);
      grdValues.Refresh();
      ShowCount(grdValues.GetRowCount());

      return;
    }

    _cts = new CancellationTokenSource();
    _ctsProgress = new CancellationTokenSource();

    WpfUtil.SetVisibility(false, lblMessage);
    ShowProgressIndicator(_ctsProgress.Token);

    // Control values are copied into locals so the background work never touches the UI controls
    // and later edits cannot change a running search.
    string searchString = SearchString;
    string columnName = _columnName;
    bool removeMatching = RemoveMatching;
    CancellationToken token = _cts.Token;
    Field field = null;
    Cell[] uniqueValues = null;

    // Writes field and uniqueValues, which become _field and _uniqueValues (read by the cell
    // provider to fill the grid) only if this search is still current.
    void work()
    {
      Field[] result = SearchFilter.RunWith(columnName, searchString, false, SearchType.Contains, removeMatching, token, _mds.Dataset);
      // Of the fields returned by the filter, only the one named like the column is kept.
      field = result.SingleOrDefault(b => b.Name == columnName);
      uniqueValues = field.GetUniqueValues(token);
    };

    try
    {
      // If the token is cancelled, the awaited task ends as cancelled and the await throws
      // OperationCanceledException, which is caught below without any message.
      await Task.Factory.StartNew(work, token);
    }
    catch (OperationCanceledException) { return; }
    catch (AggregateException ex)
    {
      // A cancellation wrapped inside an AggregateException is ignored in the same way; any other
      // inner error is shown.
      if (ex.InnerException != null)
      {
        if (ex.InnerException is not OperationCanceledException) { ShowErrorMessage(ex.InnerException.Message); }
      }
      else
      {
        ShowErrorMessage(ex.Message);
      }

      return;
    }
    catch (Exception ex)
    {
      ShowErrorMessage(ex.Message);
      return;
    }

    // A newer search has cancelled this token, so its results are dropped and its progress
    // handling is left to the newer run.
    if (token.IsCancellationRequested) return;
    _field = field;
    _uniqueValues = uniqueValues;

    if (_field != null)
    {
      grdValues.SetRowCount(_uniqueValues.Length);
      grdValues.Refresh();
    }
    else
    {
      grdValues.SetRowCount(0);
      grdValues.Refresh();
    }
    ShowCount(grdValues.GetRowCount());

    HideProgressIndicator();
    // Cancelling also stops a pending ShowProgressIndicator, so a search that finishes within 100
    // ms never shows the indicator.
    _ctsProgress.Cancel();
  }

  /// <summary>
  /// The indicator replaces the grid and the count only after a 100 ms delay that has not been
  /// cancelled, so quick searches do not flicker.
  /// </summary>
  async void ShowProgressIndicator(CancellationToken token)
  {
    try
    {
      await Task.Delay(100, token);
      if (!token.IsCancellationRequested)
      {
        WpfUtil.SetVisibility(true, ctlProgress);
        WpfUtil.SetVisibility(false, bdrValues, tbCount);
      }
    }
    catch (OperationCanceledException) { }
  }

  void HideProgressIndicator()
  {
    WpfUtil.SetVisibility(false, ctlProgress);
    WpfUtil.SetVisibility(true, bdrValues, tbCount);
  }

  private void ShowErrorMessage(string text)
  {
    // The pending indicator is cancelled and the message takes the place of the grid. The next
    // search hides the message again.
    _ctsProgress?.Cancel();
    lblMessage.Text = text;
    WpfUtil.SetVisibility(false, ctlProgress, bdrValues, tbCount);
    WpfUtil.SetVisibility(true, lblMessage);
  }
  #endregion

  #region Cancel()

  public void Cancel()
  {
    _cts?.Cancel();
    _ctsProgress?.Cancel();
  }
  #endregion

  #region ShowCount()

  void ShowCount(int count)
  {
    // Digits are grouped by the current culture, for example 12345 gives "12,345" under an English
    // culture.
    tbCount.Text = "Match count: " + count.ToString("#,##0");
  }

  #endregion

  #region GetCellTextAlignmentColor()

  /// <summary>
  /// Column 0 shows the raw value with the cell's own alignment. Column 1 exists only for date
  /// formats and shows the value formatted by the column format. Before the first finished search,
  /// every cell is empty.
  /// </summary>
  Tuple<string, TextAlignment, Brush, Brush> GetCellTextAlignmentColor(int col, int row)
  {
    string s = string.Empty;
    TextAlignment ta = TextAlignment.Left;

    if (_uniqueValues != null)
    {
      if (col == 0)
      {
        s = _uniqueValues[row].ToString();
        ta = CellFormatting.GetCellAlignment(_uniqueValues[row]);
      }
      else
      {
        if (ContractsUtil.IsDateColumnFormat(_columnFormat))
        {
          s = ContractsUtil.GetCellText(_uniqueValues[row], _columnFormat, null);
        }
      }
    }

    return new Tuple<string, TextAlignment, Brush, Brush>(s, ta, null, null);
  }

  #endregion

  #region Event handlers

#pragma warning disable IDE1006 // Benennungen von Stilregeln
  private void btnPreview_Click(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Benennungen von Stilregeln
  {
    ShowValuesAsync();
  }

#pragma warning disable IDE1006 // Benennungen von Stilregeln
  private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
#pragma warning restore IDE1006 // Benennungen von Stilregeln
  {
    InitializeDataGrid();

    ShowValuesAsync();
  }

#pragma warning disable IDE1006 // Benennungen von Stilregeln
  private void mnuCellCopy_Click(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Benennungen von Stilregeln
  {
    ClipboardActions.CopyItem(grdValues);
  }

  #endregion

  #region Control state accessors

  bool RemoveMatching
  {
    // Option index 1 means remove the matching rows; 0 means keep them.
    get => rsMode.SelectedIndex == 1;
    set => rsMode.SelectedIndex = value ? 1 : 0;
  }

  public string SearchString
  {
    get => txtSearchString.Text;
    set => txtSearchString.Text = value;
  }

  #endregion

  #region IFilterHost interface

  public bool Validate()
  {
    if (!ValidationHelper.ValidateTextBox(txtSearchString, ResourceStrings.ResolveString(548636175), false, null, false)) { return false; }

    return true;
  }

  public void Apply()
  {
    // The action uses the current text and mode, not the previewed results, so no preview is
    // needed before applying.
    ActionAccelerator.AddSearchFilterAction(_columnName, SearchString, RemoveMatching);

    OnFilterApplied();
  }

#pragma warning disable IDE1006 // Benennungen von Stilregeln
  private void btnFilter_Click(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Benennungen von Stilregeln
  {
    // Only this button path validates; a direct Apply call skips the text check.
    if (Validate()) { Apply(); }
  }

  #endregion

  #region Events

  public event EventHandler FilterApplied;

  protected virtual void OnFilterApplied()
  {
    FilterApplied?.Invoke(this, EventArgs.Empty);
  }

  #endregion
}

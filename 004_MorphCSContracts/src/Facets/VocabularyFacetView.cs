namespace Morph.CSContracts.Facets;

using Filters;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;

/// <summary>
/// Represents string-backed facets with the alphabetic listing. 
/// Such facets correspond to categorical and textual-search samplers.
/// Manages pending and confirmed selections, sorting and search string.
/// </summary>
public abstract class VocabularyFacetView : ListBasedFacetView
{
  internal abstract IStringVocabularyFacet FacetStringBased { get;}
  /// <summary>
  /// Set by derived views. When true, sort and search changes run inline and ignore the caller's
  /// token.
  /// </summary>
  protected bool _syncMode;
  /// <summary> Background task that updates the list after sorting or searching.</summary>
  protected Task? _presentationUpdateTask;

  protected CancellationTokenSource? _updateCts;

  public VocabularyFacetView(Cell exceptionCell)
  {
    ExceptionCell = exceptionCell;
  }

  internal override IFacetViewSupportEvaluator FacetSupportedEvaluator => FacetStringBased.FacetSupportedEvaluator;

  internal override Task UpdateTask => _presentationUpdateTask ?? Task.CompletedTask;

  /// <summary>
  /// Sample size for this facet. Does not depend on selection or sorting or searching.
  /// </summary>
  public override int Length => FacetStringBased.FacetSupportedEvaluator.UsedVocabularyLength;

  /// <summary>
  /// Whether all values of the vocabulary are unique.
  /// </summary>
  public bool IsUnique => FacetStringBased.FacetSupportedEvaluator.FullVocabulary.IsUnique;


  /// <summary>
  /// Whether the facet has pending selected cells.
  /// Intended to be read-only info.
  /// </summary>
  public bool HasPendingSelectedCells => FacetStringBased.HasPendingSelectedCells;
  /// <summary>
  /// Whether the facet has applied selected cells.
  /// </summary>
  public bool HasAppliedSelectedCells => FacetStringBased.CurrentAppliedItemsCount > 0;

  /// <summary>
  /// Whether the facet can filter the data or it has selection of 100% of the records (empty filter).
  /// </summary>
  public override bool AffectsFilteredDataset => FacetStringBased.AffectsFilteredDataset();

  /// <summary>
  /// Shown for lines whose cell is Cell.Nothing.
  /// </summary>
  public Cell ExceptionCell { get; private set; } = Cell.Nothing;

  public override void Select(SelectOperation op)
  {
    CheckValidity();
    FacetStringBased?.Select(op);
  }

  public void SelectRow(int row, bool val)
  {
    CheckValidity();
    FacetStringBased?.Select(new SelectOperation.SingleRow(row, val));
  }

  public string SearchString => FacetStringBased.SearchString;

  public override BasicFacetState FetchState()
  {
    var facet = FacetStringBased;
    return new BasicFacetState()
    {
      Length = Length,
      UnfilteredLength = FacetStringBased.FacetSupportedEvaluator.FullVocabulary.UsedVocabularySize,
      AppliedSelectedCount = facet.CurrentAppliedItemsCount,
      SortOrder = facet.SortOrder,
      SortMode = facet.SortMode,
      Changed = facet.Changed,
      AllValuesUnique = FacetStringBased.FacetSupportedEvaluator.FullVocabulary.IsUnique,
    };
  }

  public Task SetSearchString(string str, CancellationToken token = default)
  {
    void action(CancellationToken token)
    {
      FacetStringBased.SearchString = str;
    }
    return UpdateListAsync(action, token);
  }
  #region IFilterPresentation members that require computation

  public override Task Sort(FilterSortColumn sortMode, SortOrderWithNone order, CancellationToken token = default)
  {
    var facet = FacetStringBased;
    void action(CancellationToken token)
    {
      facet.SortOrder = order;
      facet.SortMode = sortMode;
    }
    return UpdateListAsync(action, token);
  }

  /// <summary>
  /// Runs the action asynchronously if the facet has many lines, otherwise synchronously. 
  /// Sets Updating state accordingly.
  /// </summary>
  Task UpdateListAsync(Action<CancellationToken> action, CancellationToken outerToken = default)
  {
    // Small vocabularies are updated inline with no cancellation.
    if (_syncMode == true)
    {
      action(CancellationToken.None);
      return Task.CompletedTask;
    }
    else
    {
      // In the background path the facet is marked Updating, and any earlier update is cancelled
      // before a new token source is taken.
      SetAntecedentChanged(FacetStatus.Updating);
      _updateCts?.Cancel();
      _updateCts?.Dispose();
      _updateCts = _owner!.GetListSortOrSearchCancellationTokenSource(outerToken);

      // The token is captured now, so this task keeps its own token even after a later call
      // replaces _updateCts.
      var tempToken = _updateCts.Token;
      // Each task waits for the previous one before running its action, so sort and search changes
      // apply in call order.
      var oldPresentationUpdateTask = _presentationUpdateTask;
      _presentationUpdateTask = Task.Run(() => 
      {
        { try { oldPresentationUpdateTask?.Wait(); } catch (AggregateException) { } oldPresentationUpdateTask = null; }
        action(tempToken);
      });
      return _presentationUpdateTask;
    }
  }


  protected override void ResetImpl()
  {
    Select(new SelectOperation.Reset());
  }

  public override void Revert()
  {
    CheckValidity();
    // The revert is started and not awaited.
    _ = FacetStringBased.RevertIfFeasibleAsync();
  }

  public override FacetViewLine GetLine(int idx)
  {
    CheckValidity();
    var facet = FacetStringBased;
    // An index past the end of the full vocabulary yields a default line instead of throwing.
    if (idx >= facet.FacetSupportedEvaluator.FullVocabulary.Length)
    {
      return default;
    }

    var line = facet.GetLine(idx);
    if (line.Cell == Cell.Nothing)
    {
      // Replaces Cell.Nothing with the view's exception label, for example "Not a date".
      line.Cell = ExceptionCell;
    }
    return new FacetViewLine(line.Cell, line.Count, line.Total, line.IsSelected);
  }

  /// <summary>
  /// Get all cells corresponding to the lines that were selected by the user.
  /// </summary>
  public override Cell[] GetAllSelectedCells()
  {
    return FacetStringBased.AllSelectedCells();
  }

  /// <summary>
  /// Get all cells that were in the filter (confirmed/applied).
  /// </summary>
  public override Cell[] GetAppliedSelectedCells() => FacetStringBased!.CurrentAppliedItems;

  public List<Cell> GetSelectedCellsAbove(int startLineIdx)
  {
    CheckValidity();
    return FacetStringBased.GetSelectedCellsAbove(startLineIdx);
  }

  public List<Cell> GetSelectedCellsBelow(int lineIndex)
  {
    CheckValidity();
    return FacetStringBased.GetSelectedCellsBelow(lineIndex);
  }

  #endregion

  /// <summary>
  /// Pending updates are cancelled but not waited for. The facet is released last.
  /// </summary>
  public override void Dispose()
  {
    _updateCts?.Cancel();
    _updateCts?.Dispose();
    _updateCts = null;
    _owner = null;

    DisposeOfFacet();
  }

  protected abstract void DisposeOfFacet();

  public DebugLayer DebugApi => new(this);
  public class DebugLayer
  {
    private VocabularyFacetView _owner;
    public DebugLayer(VocabularyFacetView owner)
    {
      _owner = owner;
    }
    public int Length => _owner.FetchState().Length;
    public int AppliedSelectionCount => _owner.FetchState().AppliedSelectedCount;
    public bool HasAppliedSelection => AppliedSelectionCount > 0;

    public bool AffectsFilteredDataset() => _owner.FacetStringBased.AffectsFilteredDataset();
    public bool HasChanges() => _owner.FacetStringBased.Changed;

    public DataServices.Profiling.ProfileLine GetLine(int r)
    {
      var l = _owner.GetLine(r);
      return new DataServices.Profiling.ProfileLine(l.Value, l.Count, l.Selected, l.TotalCount);
    }

    public void Select(DataServices.Profiling.SelectionMode mode, CancellationToken token)
    {
      _owner.Select(mode.ToSelectOperation());
    }

    public bool IsSelected(int r)
    {
      return _owner.GetLine(r).Selected == true;
    }

    public void Filter(string filter, CancellationToken token)
    {
      _owner.SetSearchString(filter);
    }
  }
}

/*
 * Presents a time-period facet as a vocabulary list. In that list, the empty value is shown and
 * converted as a "Not a date" cell. Mode changes run inline for vocabularies of up to 50000
 * entries. Larger ones run on a background task, whose cancellation source comes from the owning
 * service and replaces any earlier one. Restore builds a fresh facet from saved state, or from the
 * named field with the previous mode, and recomputes that threshold.
 */
namespace Morph.CSContracts.Facets;
using System.Linq;
using Morph.FSContracts;
using SpecialFacets;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Xml.Linq;
using Filters;
using Morph.CSContracts.Util;

public class TimePeriodsFacetView : VocabularyFacetView
{
  public const string NotADateText = "Not a date";
  /// <summary>
  /// Passed to the base as the exception cell, so GetLine shows this cell wherever the facet yields
  /// Cell.Nothing.
  /// </summary>
  public static Cell NotADateCell = Cell.NewText(NotADateText);

  private TimePeriodsFacet? _facet;

  internal TimePeriodsFacetView(DatasetFacetService owner, TimePeriodsFacet facet) : base(NotADateCell)
  {
    _owner = owner;
    _facet = facet;
    _usedFieldNames = [facet.FacetSupportedEvaluator.ReferencedField.Name];
        // Size threshold for synchronous updates, for example 50000 entries runs inline and 50001
        // goes to a background task.
        _syncMode = facet.FacetSupportedEvaluator.FullVocabulary.Length <= 50000;
  }
  /// <summary>
  /// Also true after DisposeOfFacet has cleared _facet.
  /// </summary>
  public override bool IsInvalid => _facet == null || !_facet.IsValid || (_facet?.FacetSupportedEvaluator?.IsInvalid ?? true);
  public override int Length => _facet!.FacetSupportedEvaluator.UsedVocabularyLength;
  public override int UnfilteredLength => _facet?.FacetSupportedEvaluator?.UsedVocabularySize ?? 0;

  public TimePeriodsMode Mode => _facet!.Mode;

  internal override IFacetViewSupportEvaluator FacetSupportedEvaluator => _facet!.FacetSupportedEvaluator;

  internal override IStringVocabularyFacet FacetStringBased => _facet!.FacetSupportedEvaluator;


  #region IFilterPresentation members (read only)
  public override bool SupportsToActionConversion => true;

  public override FacetToActionsConverter CreateConverter() 
  {
    var selectedCells = _facet!.FacetSupportedEvaluator.FullVocabulary.SelectedCells();
    // The swap gives the converter the same cell the list shows for unparsed values, not the empty
    // cell.
    if (selectedCells.Contains(Cell.Nothing))
    {
      selectedCells.Remove(Cell.Nothing);
      selectedCells.Add(NotADateCell);
    }
    return new FacetToActionsConverter.TimePeriods(
       this.FacetSupportedEvaluator.ReferencedField.Name,
       _owner!.OriginalDataset.FieldNames,
       _facet.Mode,
       selectedCells);
  }

  #endregion
  #region Core filter API

  /// <summary>
  /// If there are many rows, performs update asynchronously.
  /// </summary>
  public Task SetMode(TimePeriodsMode mode, CancellationToken outerToken)
  {
    void action(CancellationToken token)
    {

      if (_facet == null)
        return;
      _facet.Mode = mode;
    }

    if (_syncMode == true)
    {
      action(outerToken);
      return Task.CompletedTask;
    }
    else
    {
      // Cancelling the previous source first stops an older mode change that is still pending.
      _updateCts?.Cancel();
      _updateCts?.Dispose();
      _updateCts = _owner!.GetListSortOrSearchCancellationTokenSource(outerToken);
      var updateToken = _updateCts.Token;

      return Task.Run(() => action(updateToken));
    }
  }

  #endregion

  internal static TimePeriodsFacetView Create(DatasetFacetService owner, TimePeriodsFacet facet)
  {
    return new TimePeriodsFacetView(owner, facet);
  }
  protected override void DisposeOfFacet()
  {
    _facet = null;
  }

  #region File open

  internal override void Restore(
    Dataset originalDataset,
    FacetSavedStateBase? state,
    DefaultMemoryCache additionalCache,
    CancellationToken token = default)
  {
    // Always reset field
    var field = originalDataset.Fields.FirstOrDefault(FieldIsSuitable);
    // Captured before _facet is replaced below, so a restore without saved state keeps the current
    // mode.
    var lastMode = _facet!.Mode;
    var oldState = state as TimePeriodsSavedState;

    // Interim facet built from the stored field name, with the saved mode or Year, so _facet stays
    // non-null when the field is missing and the method returns early.
    _facet = new TimePeriodsFacet(this._usedFieldNames[0], oldState?.Mode ?? TimePeriodsMode.Year);

    if (field == null)
      return;

    if (state == null)
    {
      _facet = new TimePeriodsFacet(field, lastMode);
      // Recomputed because the rebuilt vocabulary can differ in size from the one seen in the
      // constructor.
      _syncMode = _facet.FacetSupportedEvaluator.FullVocabulary.Length <= 50000;
    }
    else
    {
      var react = TimePeriodsFacet.Rebuild(field, oldState!, true, additionalCache, token);
      _facet = react;
      _syncMode = _facet.FacetSupportedEvaluator.FullVocabulary.Length <= 50000;
    }
  }

  /// <summary>
  /// Matches only by the first used field name, which the constructor set from the facet's
  /// referenced field.
  /// </summary>
  bool FieldIsSuitable(Field f)
  {
    return f.Name == _usedFieldNames[0];
  }

  #endregion
}

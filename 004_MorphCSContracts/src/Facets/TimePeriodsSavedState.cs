namespace Morph.CSContracts.Facets;
using Morph.FSContracts;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using SpecialFacets;

/// <summary>
/// Persistent settings of a time periods facet.
/// </summary>
public class TimePeriodsSavedState : FacetSavedStateBase, ISingleFieldSavedState
{
  public TimePeriodsSavedState()
  {
  }

  public TimePeriodsSavedState(BasicFilterSavedState filterState, TimePeriodsMode mode)
  {
    Mode = mode;
    FieldName = filterState.FieldName;
    State = filterState.State;
    SortOrder = filterState.SortOrder;
    SortColumn = filterState.SortColumn;
  }

  /// <summary>
  /// Counts as heavy above 200000 selected cells.
  /// </summary>
  public override bool SerializationIsHeavy => State != null && State.SelectedCells != null && State.SelectedCells.Count > 200000;

  public override string Tag => nameof(TimePeriodsSavedState);

  public string FieldName { get; set; }

  public TimePeriodsMode Mode { get; set; }

  public SortOrderWithNone SortOrder { get; set; }

  public FilterSortColumn SortColumn { get; set; }

  /// <summary>
  /// Non-null by default. It becomes null when ApplySelection receives a state that is not a
  /// BasicSelectionState.
  /// </summary>
  public BasicSelectionState? State { get; set; } = new BasicSelectionState();

  internal override ISerializableSelectionState CreateSelectionState()
  {
    return State;
  }

  internal override void ApplySelection(ISerializableSelectionState state)
  {
    State = state as BasicSelectionState;
  }

  internal override void SaveSpecificFieldMetadata(XElement data)
  {
    // Default values are not written. SpecificRead falls back to the same defaults, so a Year
    // mode with no sort round-trips as an element with none of these attributes.
    XmlUtil.AddEnumAttributeIfNotDefault(data, nameof(Mode), Mode, TimePeriodsMode.Year);
    XmlUtil.AddEnumAttributeIfNotDefault(data, nameof(SortOrder), SortOrder, SortOrderWithNone.None);
    XmlUtil.AddEnumAttributeIfNotDefault(data, nameof(SortColumn), SortColumn, FilterSortColumn.None);
  }

  internal override void SpecificRead(XElement data)
  {
    Mode = XmlUtil.GetXAttributeEnumValue(data, nameof(Mode), TimePeriodsMode.Year);
    SortOrder = XmlUtil.GetXAttributeEnumValue(data, nameof(SortOrder), SortOrderWithNone.None);
    SortColumn = XmlUtil.GetXAttributeEnumValue(data, nameof(SortColumn), FilterSortColumn.None);
  }

  internal override IFacetViewSupportEvaluator SpecificRestore(RestoreFacetArgs args, bool restoreSelection, IFacetMemoryCache cache, CancellationToken token)
  {
    return TimePeriodsFacet.Rebuild(args.BackingField.ReferencedField, this, restoreSelection, cache, token);
  }

  /// <summary>
  /// The selection state is shared with the clone, not copied.
  /// </summary>
  internal override FacetSavedStateBase SpecificClone()
  {
    return new TimePeriodsSavedState()
    {
      FieldName = FieldName,
      SortColumn = SortColumn,
      SortOrder = SortOrder,
      Mode = Mode,
      State = State
    };
  }
}

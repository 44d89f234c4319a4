/*
 * Persists a text length facet's field name, basic selection state, sort column and sort order.
 * The sort enums are written as attributes only when they differ from None, and SpecificRead
 * defaults them back to None, so values round-trip. It can also be seeded from a
 * BasicFilterSavedState. SpecificRestore rebuilds the facet through TextLengthFacet.Create from
 * the proxy's referenced field.
 */
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Facets;

public class TextLengthSavedState : FacetSavedStateBase, ISingleFieldSavedState
{
    string _fieldName;
    BasicSelectionState _state = new BasicSelectionState();
    FilterSortColumn _sortColumn;
    SortOrderWithNone _sortOrder;

    public TextLengthSavedState()
    {
    }

    /// <summary>
    /// Copies four values from the filter state, and State ends up as the same object, not a
    /// separate one.
    /// </summary>
    public TextLengthSavedState(BasicFilterSavedState filterState)
    {
        this.FieldName = filterState.FieldName;
        this.State = filterState.State;
        this.SortOrder = filterState.SortOrder;
        this.SortColumn = filterState.SortColumn;
    }

    /// <summary>
    /// True only above 200000 selected cells, so 200000 gives false and 200001 gives true, and a
    /// null state or cell set gives false.
    /// </summary>
    public override bool SerializationIsHeavy =>
        State != null && State.SelectedCells != null && State.SelectedCells.Count > 200000;

    public override string Tag => "Text length";

    public string FieldName
    {
        get => this._fieldName;
        set => this._fieldName = value;
    }

    public BasicSelectionState State
    {
        get => this._state;
        set => this._state = value;
    }

    public FilterSortColumn SortColumn
    {
        get => this._sortColumn;
        set => this._sortColumn = value;
    }

    public SortOrderWithNone SortOrder
    {
        get => this._sortOrder;
        set => this._sortOrder = value;
    }

    internal override ISerializableSelectionState CreateSelectionState() => State;

    /// <summary>
    /// The `as` cast stores null when the incoming state is not a BasicSelectionState.
    /// </summary>
    internal override void ApplySelection(ISerializableSelectionState state) =>
        State = state as BasicSelectionState;

    internal override void SaveSpecificFieldMetadata(XElement xel)
    {
        XmlUtil.AddEnumAttributeIfNotDefault(xel, "SortOrder", this.SortOrder, SortOrderWithNone.None);
        XmlUtil.AddEnumAttributeIfNotDefault(xel, "SortColumn", this.SortColumn, FilterSortColumn.None);
    }

    internal override void SpecificRead(XElement xel)
    {
        this.SortOrder = XmlUtil.GetXAttributeEnumValue(xel, "SortOrder", SortOrderWithNone.None);
        this.SortColumn = XmlUtil.GetXAttributeEnumValue(xel, "SortColumn", FilterSortColumn.None);
    }

    internal override IBasicFacet SpecificRestore(RestoreFacetArgs args, bool restoreSelectionFlag,
      IFacetMemoryCache cache, CancellationToken cancellationToken)
    {
        var f = args.BackingField;
        return TextLengthFacet.Create(f.ReferencedField, this, restoreSelectionFlag, cache, cancellationToken);
    }

    /// <summary>
    /// The clone shares the State object with the original.
    /// </summary>
    internal override FacetSavedStateBase SpecificClone() =>
        new TextLengthSavedState
        {
            FieldName = FieldName,
            SortColumn = SortColumn,
            SortOrder = SortOrder,
            State = State
        };
}

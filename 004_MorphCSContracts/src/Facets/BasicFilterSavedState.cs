/*
 * Saved state of a single-field basic facet: field name, sort order, sort column and selected
 * cells. Sort settings are stored as XML attributes, while the selection travels separately as an
 * ISerializableSelectionState. SpecificRestore rebuilds a BasicFacetCore from all of them, and
 * BasicFacetView.RestoreFacetState reads SortOrder and SortColumn back from this type.
 */
using System.Xml.Linq;
using System.Threading;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public class BasicFilterSavedState : FacetSavedStateBase, ISingleFieldSavedState
{
    private string _fieldName;
    private SortOrderWithNone _sortOrder;
    private FilterSortColumn _sortColumn;
    private BasicSelectionState _state = new BasicSelectionState();
    public override bool SerializationIsHeavy
    {
        // More than 200,000 selected cells counts as heavy. A null State or a null cell set counts
        // as light.
        get { return State != null && State.SelectedCells != null && State.SelectedCells.Count > 200_000; }
    }

    public override string Tag
    {
        get { return "BasicFacetView"; }
    }

    public string FieldName
    {
        get { return _fieldName; }
        set { _fieldName = value; }
    }
    public SortOrderWithNone SortOrder
    {
        get { return _sortOrder; }
        set { _sortOrder = value; }
    }
    public FilterSortColumn SortColumn
    {
        get { return _sortColumn; }
        set { _sortColumn = value; }
    }
    public BasicSelectionState State
    {
        get { return _state; }
        set { _state = value; }
    }

    internal override ISerializableSelectionState CreateSelectionState() => State;

    /// <summary>
    /// A state of any other type becomes null here rather than throwing.
    /// </summary>
    internal override void ApplySelection(ISerializableSelectionState state) => State = state as BasicSelectionState;

    internal override void SaveSpecificFieldMetadata(XElement parent)
    {
	    // Values equal to None are omitted, and SpecificRead falls back to None when an attribute
	    // is absent, so the pair round-trips.
	    XmlUtil.AddEnumAttributeIfNotDefault(parent, /*>lit*/"SortOrder"/*lit<*/, SortOrder, SortOrderWithNone.None);
	    XmlUtil.AddEnumAttributeIfNotDefault(parent, /*>lit*/"SortColumn"/*lit<*/, SortColumn, FilterSortColumn.None);
    }

    internal override void SpecificRead(XElement parent)
    {
        SortOrder = XmlUtil.GetXAttributeEnumValue(parent, /*>lit*/"SortOrder"/*lit<*/, SortOrderWithNone.None);
        SortColumn = XmlUtil.GetXAttributeEnumValue(parent, /*>lit*/"SortColumn"/*lit<*/, FilterSortColumn.None);
    }

    internal override FacetCore SpecificRestore(RestoreFacetArgs args, bool actionStateValid, IFacetMemoryCache memCache, CancellationToken cancellationToken)
    {
	    // When the action state is not valid, the selection is dropped and only sorting is
	    // restored.
	    var sstate = actionStateValid ? State : null;
        return BasicFacetCore.Create(args.BackingField, sstate, memCache, SortOrder,SortColumn, cancellationToken);
    }

	internal override FacetSavedStateBase SpecificClone()
	{
		// State is a reference type, so the clone shares the same selection object with this
		// instance.
		return new BasicFilterSavedState{FieldName = FieldName, SortColumn = SortColumn, SortOrder = SortOrder, State = State};
	}
}

/*
 * Facet over the time periods of a field. It can be built from a real field with live state, or
 * from a name alone with placeholder state.
 */
using System.Threading;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets.TimePeriodTree;

internal sealed partial class YearFacetTree : BaseFacet
{
    private TimePeriodsMode tpMode;

    public YearFacetTree(Field field, TimePeriodsMode tpMode)
    {
        this.field = field;
        this.tpMode = tpMode;
        state = CreateState(this.field, this.tpMode, CancellationToken.None);
        // An ascending sort by value is applied right after the state is created.
        state.Apply(SortOrderWithNone.Ascending, FilterSortColumn.Value, default);
    }

    internal YearFacetTree(string fieldName, TimePeriodsMode tpMode = TimePeriodsMode.Year)
    {
        // A name-only facet gets an empty constant column and the shared empty period tree, and
        // defaults to year mode.
        field = new Field(fieldName, ConstantColumn.empty);
        this.tpMode = tpMode;
        state = PeriodTreeFacet.Empty;
    }
}

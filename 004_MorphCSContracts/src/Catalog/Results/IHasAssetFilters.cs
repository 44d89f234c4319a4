/*
 * Lets a catalog result expose its asset filters and convert them into parameters.
 */
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Catalog.Results
{
    public interface IHasAssetFilters
    {
        IEnumerable<IAssetFilter> AssetFilters { get; }

        ParameterBase[] FiltersAsParameters();
    }
}

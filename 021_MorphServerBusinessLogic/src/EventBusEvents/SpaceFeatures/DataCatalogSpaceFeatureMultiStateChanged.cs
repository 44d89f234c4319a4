/*
 * Binds the multi-change base to CatalogRepository features, passing the array of change data
 * unchanged to the base constructor.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class DataCatalogSpaceFeatureMultiStateChanged : SpaceFeatureMultiStateChangedBase<CatalogRepository>
{
    public DataCatalogSpaceFeatureMultiStateChanged(SpaceFeatureStateChangedData<CatalogRepository>[] data) : base(data)
    { }
}

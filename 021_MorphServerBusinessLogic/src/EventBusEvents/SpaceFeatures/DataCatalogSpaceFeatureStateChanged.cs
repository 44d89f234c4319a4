/*
 * Binds the single-change base to CatalogRepository features, passing one change record unchanged
 * to the base constructor.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class DataCatalogSpaceFeatureStateChanged : SpaceFeatureStateChangedBase<CatalogRepository>
{
    public DataCatalogSpaceFeatureStateChanged(SpaceFeatureStateChangedData<CatalogRepository> data) : base(data)
    { }
}

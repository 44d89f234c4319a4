/*
 * Tracking descriptor for a catalog item. It exposes the item type as a string and as the boxed
 * enum, with the item's full path as the tracking id, and HasTracking is always true. The second
 * constructor reports a different type but keeps the item's path.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData
{
    public class CatalogItemTracker : IDataTracker
    {
        public string ItemTypeString { get; }

        public object ItemTypeObject { get; }

        public string ItemTrackId { get; }

        public bool HasTracking => true;

        public CatalogItemTracker(CatalogEntity catalogItem)
        {
            ItemTypeString = catalogItem.Type.ToString();
            ItemTypeObject = catalogItem.Type;
            ItemTrackId = catalogItem.FullPath;
        }

        public CatalogItemTracker(CatalogEntity catalogItem, CatalogEntityType overrideType)
        {
            ItemTypeString = overrideType.ToString();
            ItemTypeObject = overrideType;
            ItemTrackId = catalogItem.FullPath;
        }
    }
}

/*
 * Binds the single-change base to untyped object features, passing its one data item straight
 * through.
 */
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class ApiServerSpaceFeatureStateChanged : SpaceFeatureStateChangedBase<object>
{
    public ApiServerSpaceFeatureStateChanged(SpaceFeatureStateChangedData<object> data) : base(data)
    { }
}

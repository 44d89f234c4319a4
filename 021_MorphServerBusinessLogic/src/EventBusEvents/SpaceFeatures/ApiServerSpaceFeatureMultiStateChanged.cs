/*
 * Binds the multi-change base to untyped object features, passing the data array straight through.
 */
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class ApiServerSpaceFeatureMultiStateChanged : SpaceFeatureMultiStateChangedBase<object>
{
    public ApiServerSpaceFeatureMultiStateChanged(SpaceFeatureStateChangedData<object>[] data) : base(data)
    { }
}

/*
 * Binds the multi-change base to ComposedServerTaskFeature, passing the array of change data
 * unchanged to the base constructor.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class SpaceTasksFeatureMultiStateChanged : SpaceFeatureMultiStateChangedBase<ComposedServerTaskFeature>
{
    public SpaceTasksFeatureMultiStateChanged(SpaceFeatureStateChangedData<ComposedServerTaskFeature>[] data) : base(data)
    { }
}

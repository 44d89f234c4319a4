/*
 * Binds the single-change base to ComposedServerTaskFeature, passing one change record unchanged
 * to the base constructor.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class SpaceTasksFeatureStateChanged : SpaceFeatureStateChangedBase<ComposedServerTaskFeature>
{
    public SpaceTasksFeatureStateChanged(SpaceFeatureStateChangedData<ComposedServerTaskFeature> data) : base(data)
    { }
}

using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.SpaceTasks;

public abstract partial class BaseSpaceFeatureOrchestrator<TFeatureConfiguration, TFeatureModule, TFeatureModel>
{
    /// <summary>
    /// One entry for each module whose state after the rebuild differs (structurally) from the
    /// state captured before it, in the order of the modules. Modules dropped by the rebuild give
    /// no entry.
    /// </summary>
    private SpaceFeatureStateChangedData<TFeatureModel>[] EnumerateStateChangedEvents(
        Dictionary<string, SpaceFeatureState<TFeatureModel>> prevStates, List<TFeatureModule> modules)
    {
        var changes = new List<SpaceFeatureStateChangedData<TFeatureModel>>();
        foreach (var module in modules)
        {
            var name = module.GetName();
            if (prevStates.TryGetValue(name, out var prevState) && !Equals(prevState, module.FeatureState))
            {
                changes.Add(new SpaceFeatureStateChangedData<TFeatureModel>(name, SpaceFeatureType, prevState, module.FeatureState));
            }
        }

        return changes.ToArray();
    }
}

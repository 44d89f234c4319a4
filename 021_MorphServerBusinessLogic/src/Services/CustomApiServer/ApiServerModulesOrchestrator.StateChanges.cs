using System.Collections.Generic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public partial class ApiServerModulesOrchestrator
    {
        /// <summary>
        /// One entry for each module whose state after the rebuild differs (structurally) from the
        /// state captured before it, in the order of the modules. Modules new to the collection
        /// give no entry.
        /// </summary>
        private SpaceFeatureStateChangedData<object>[] EnumerateStateChangedEvents(
            Dictionary<string, SpaceFeatureState<object>> prevStates, IEnumerable<ApiServerModule> modules)
        {
            var changes = new List<SpaceFeatureStateChangedData<object>>();
            foreach (var module in modules)
            {
                if (prevStates.TryGetValue(module.SpaceName, out var prevState) && !Equals(prevState, module.State))
                {
                    changes.Add(new SpaceFeatureStateChangedData<object>(module.SpaceName, Morph.Server.FSLogic.SpaceFeatureType.ApiServer, prevState, module.State));
                }
            }

            return changes.ToArray();
        }
    }
}

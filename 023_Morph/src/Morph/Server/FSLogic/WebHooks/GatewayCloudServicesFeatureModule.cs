using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.WebHooks;

public class GatewayCloudServicesFeatureModule
{
    internal SpaceFeatureState<IWebAutomationFeature> _state;

    /// <summary>
    /// Stores the feature state of the web automation gateway.
    /// </summary>
    /// <param name="state"></param>
    public Task ConfigureGateway(SpaceFeatureState<IWebAutomationFeature> state)
    {
        // The state is kept as given and replaces any earlier one; nothing here copies or
        // validates it, and the returned task is already complete.
        _state = state;
        return Task.CompletedTask;
    }
}

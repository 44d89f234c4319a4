using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// The web automation feature of one space, as the web automation orchestrator keeps it.
    /// </summary>
    public interface IWebAutomationServicesFeatureModule : ISpaceFeatureModule<IWebAutomationFeature>
    {
    }
}

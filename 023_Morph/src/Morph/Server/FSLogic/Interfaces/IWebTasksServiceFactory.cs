using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Makes the web tasks service of a space linked to its web space (the web automation orchestrator calls it
    /// when it brings the feature up, then initialises the service).
    /// </summary>
    public interface IWebTasksServiceFactory
    {
        IWebTasksService CreateNew(WebSpaceActiveLink webSpaceActiveLink);
    }
}

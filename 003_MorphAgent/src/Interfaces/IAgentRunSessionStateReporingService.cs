/*
 * Reports run-session events asynchronously, with one overload for session events and one for
 * provider events.
 */
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System.Threading.Tasks;

namespace Morph.Agent.Interfaces
{
    interface IAgentRunSessionStateReporingService
    {
        Task Report(RunSessionEvent runSessionEvent);

        Task Report(RunSessionProviderEvent runSessionProviderEvent);
    }
}

/*
 * Result publisher that stores nothing: it maps the final run state and reports the session
 * finished, whatever the output or the state.
 */
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class DevNullResultPublisher : IRunSessionResultPublisher
    {
        public Task PushAsync(
            RunSessionResultOutput output,
            RunSessionState runSessionState,
            RunSessionContext runSessionContext)
        {
            // Completes at once because nothing is awaited.
            runSessionContext.RunSessionReporter.ReportFinished(RunSessionAgentMapper.MapState(runSessionState));

            return Task.CompletedTask;
        }
    }
}

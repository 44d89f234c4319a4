/*
 * Result publisher that writes no data of its own: it maps the final run state, reports the
 * session finished, and returns a completed task.
 */
using Morph.DataServices;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class DirectScalarTextResultPublisher : IRunSessionResultPublisher
    {
        public Task PushAsync(
            RunSessionResultOutput output,
            RunSessionState runSessionState,
            RunSessionContext runSessionContext)
        {
            // The state, including any scalar text result it holds, is reported only through the
            // mapper.
            runSessionContext.RunSessionReporter.ReportFinished(RunSessionAgentMapper.MapState(runSessionState));

            return Task.CompletedTask;
        }
    }
}

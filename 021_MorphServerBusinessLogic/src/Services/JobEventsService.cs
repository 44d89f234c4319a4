/*
 * Feeds agent events into the mailbox inherited from MailboxServiceBase.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
    public class JobEventsService : MailboxServiceBase<AgentEvent>, IJobEventsMainboxService
    {
        public async Task Enqueue(AgentRunSessionReportEvent agentRunSessionReportEvent)
        {
            await _witer.WriteAsync(agentRunSessionReportEvent);
        }

        /// <summary>
        /// Unlike the awaited report write, TryWrite is called without waiting and its result is
        /// not checked.
        /// </summary>
        public void Enqueue(AgentStoppedEvent agentFailed)
        {
            _witer.TryWrite(agentFailed);
        }
    }
}

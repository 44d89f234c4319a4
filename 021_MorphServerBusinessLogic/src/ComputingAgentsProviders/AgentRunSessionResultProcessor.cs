/*
 * Runs when a session has finished: it writes the final state to the diagnostic log, then picks a
 * result publisher from the factory by the requested result output and awaits its push. An output
 * kind with no registered publisher raises NotSupportedException, so nothing is reported for it.
 */
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model;
using Morph.DataDrivers.Hibc;
using Morph.CSContracts.Database;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class AgentRunSessionResultProcessor : IAgentRunSessionResultProcessor
    {
        private IRunSessionResultPublisherFactory _sessionResultPublisherFactory;

        public AgentRunSessionResultProcessor(
            IRunSessionResultPublisherFactory sessionResultPublisherFactory)
        {
            _sessionResultPublisherFactory = sessionResultPublisherFactory;
        }

        /// <summary>
        /// Both arguments are required; the state is logged before any publishing happens.
        /// </summary>
        public async Task RunSessionCompletionContinuationFunction(
            RunSessionState runSessionState,
            RunSessionContext runSessionContext)
        {
            if (runSessionState == null)
                throw new ArgumentNullException(nameof(runSessionState));

            if (runSessionContext == null)
                throw new ArgumentNullException(nameof(runSessionContext));

            RunSessionAgentProviderLogHelper.dlog_runsession_finished(runSessionContext.DiagnosticLogger, runSessionState);

            // The same RunSessionResultOutput both selects the publisher and is passed on to it.
            if (this._sessionResultPublisherFactory.TryGetFor(
                    runSessionContext.Request.Options.RunSessionResultOutput,
                    out IRunSessionResultPublisher resultPublisher))
            {
                await resultPublisher.PushAsync(
                    output: runSessionContext.Request.Options.RunSessionResultOutput,
                    runSessionState: runSessionState,
                    runSessionContext: runSessionContext);
            }
            else
            {
                // Thrown after the finish was already logged, but before any publisher reports it.
                throw new NotSupportedException("Not supported RunSessionResult publisher");
            }

            return;
        }
    }
}

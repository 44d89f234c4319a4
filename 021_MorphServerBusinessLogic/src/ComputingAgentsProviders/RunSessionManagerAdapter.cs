/*
 * Wraps a RunSessionManager so callers can run a session, fail one session by id, or fail all
 * sessions, while the manager's progress is relayed to the supplied sink. Session-count changes
 * become RunSessionsCountChanged events, and warnings are mapped to no event at all.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Services;
using Morph.CSContracts;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class RunSessionManagerAdapter
    {
        private readonly IProgress<RunSessionProviderEvent> _progress;
        private readonly RunSessionManager _runSessionManager;

        public RunSessionManagerAdapter(IProgress<RunSessionProviderEvent> progress)
        {
            _progress = progress;

            // Each count change is reported to _progress as RunSessionsCountChanged carrying the
            // new count, so a count of 3 is reported with 3.
            var countProgress = new ProgressTransformator<SessionCountChangedEventArgs, RunSessionProviderEvent>(
                x => FSharpOption<RunSessionProviderEvent>.Some(
                    new RunSessionProviderEvent.RunSessionsCountChanged(
                        x.RunSessionCount)), _progress);

            var warningProgress = new ProgressTransformator<WarningOccuredEventArgs, RunSessionProviderEvent>(
                x => FSharpOption<RunSessionProviderEvent>.None, _progress);


            // Both transformers must exist before the manager is built, because the manager
            // receives them as its warning and count sinks.
            _runSessionManager = new RunSessionManager(warningProgress, countProgress);
        }



        public Task<RunSessionState> RunAsync(RunSession runSession)
        {
            return _runSessionManager.RunAsync(runSession);
        }

        /// <summary>
        /// Returns false when no session has the given id; otherwise it fails that session and
        /// returns true.
        /// </summary>
        public bool TryFail(Guid runSessionId, string reason)
        {
            return _runSessionManager.TryGetById(runSessionId).Match(
               runsession =>
               {
                   runsession.Fail();
                   return true;
               },
               () => false
               );

        }

        public void FailAll()
        {
            _runSessionManager.FailAll();
        }
    }
}

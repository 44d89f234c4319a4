namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Locations;
    using System;
    using System.Linq;

    public class RunSessionContextReporter
    {
        private readonly IProgress<RunSessionEvent> _runSessionProgressReporter;
        private readonly string _requestComputationId;
        /// <summary>
        /// Set by each final-state report and never reset; nothing here stops a second final report
        /// from being sent.
        /// </summary>
        private bool _finalStateReported;

        public RunSessionContextReporter(IProgress<RunSessionEvent> runSessionProgressReporter, string requestComputationId)
        {
            _runSessionProgressReporter = runSessionProgressReporter ?? throw new ArgumentNullException(nameof(runSessionProgressReporter));
            _requestComputationId = requestComputationId ?? throw new ArgumentNullException(nameof(requestComputationId));
        }

        public bool IsFinalStateReported => _finalStateReported;

        /// <summary>
        /// A start cancelled before running counts as a final state.
        /// </summary>
        public void ReportStartFailedDueCancellation()
        {
            _runSessionProgressReporter.Report(
                new RunSessionEvent.StartFailed(
                    DateTime.UtcNow,
                    _requestComputationId, 
                    new StartFailedReason.Cancelled())
                );

            _finalStateReported = true;
        }

        public void ReportStartFailedDueError(Error[] errors)
        {
            if (errors is null)
            {
                throw new ArgumentNullException(nameof(errors));
            }

            _runSessionProgressReporter.Report(
                new RunSessionEvent.StartFailed(
                    DateTime.UtcNow,
                    _requestComputationId, 
                    new StartFailedReason.Failure(
                        errors.Select(RunSessionAgentMapper.ObfuscateError).ToArray()
                    )));

            _finalStateReported = true;
        }

        public void ReportFinished(RunSessionStateModel state)
        {
            _runSessionProgressReporter.Report(
                new RunSessionEvent.Finished(DateTime.UtcNow, _requestComputationId, state));

            _finalStateReported = true;
        }

        /// <summary>
        /// An AggregateException is flattened so nested aggregates yield one Error per leaf
        /// exception; for example, an aggregate holding two exceptions, one of them an aggregate of
        /// two more, gives three errors. Any other exception gives one error. Each error is located
        /// at "RunSession Provider".
        /// </summary>
        public void ReportFailed(Exception ex)
        {
            Error[] errors = ex switch
            {
                AggregateException agg => agg
                    .Flatten()
                    .InnerExceptions
                    .Select(x => new Error(x, Location.Of("RunSession Provider")))
                    .ToArray(),
                _ => new Error[] { new Error(ex, Location.Of("RunSession Provider")) }
            };
            _runSessionProgressReporter.Report(
                new RunSessionEvent.Finished(
                    DateTime.UtcNow, 
                    _requestComputationId,
                    new RunSessionStateModel.Failure(
                        errors.Select(RunSessionAgentMapper.ObfuscateError).ToArray()
                    )));

            _finalStateReported = true;
        }

        /// <summary>
        /// Reporting start does not set the final-state flag, because more events are expected
        /// after it.
        /// </summary>
        public void ReportStarted(RunSessionEvent.Started started)
        {
            if (started == null)
            {
                throw new ArgumentNullException(nameof(started));
            }

            _runSessionProgressReporter.Report(started);
        }
    }
}

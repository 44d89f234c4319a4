/*
 * Selects the result publisher for a run session's configured output kind. The four publishers are
 * created once in the constructor and shared across all calls, with the dataset and record
 * publishers sharing the publishing service and the record publisher also getting the progress
 * sink for upload-failure events. TryGetFor follows the usual try pattern: it returns false with a
 * null publisher for an unknown output kind and throws only for null input.
 */
using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
    using Morph.Server.FSLogic.Models;
    using System;

    public class RunSessionResultPublisherFactory : IRunSessionResultPublisherFactory
    {
        private readonly IRunSessionResultPublishingService _runSessionResultPublishingService;
        private readonly IProgress<RunSessionProviderEvent> _progress;

        private readonly IRunSessionResultPublisher _devNull;
        private readonly IRunSessionResultPublisher _directScalarText;
        private readonly IRunSessionResultPublisher _dataset;
        private readonly IRunSessionResultPublisher _recordPublisher;

        public RunSessionResultPublisherFactory(
            IRunSessionResultPublishingService runSessionResultPublishingService,
            IProgress<RunSessionProviderEvent> progress
        )
        {
            _runSessionResultPublishingService = runSessionResultPublishingService;
            _progress = progress;

            // Created once per factory, so every matching output of this factory is handled by the
            // same publisher instance.
            _devNull = new DevNullResultPublisher();
            _directScalarText = new DirectScalarTextResultPublisher();
            _dataset = new DatasetIntoResultStorePublisher(_runSessionResultPublishingService);
            _recordPublisher = new RecordPublisher(_runSessionResultPublishingService, _progress);
        }

        public bool TryGetFor(RunSessionResultOutput runSessionResultOutput, out IRunSessionResultPublisher publisher)
        {
            if (runSessionResultOutput == null) 
            {
                throw new ArgumentNullException(nameof(runSessionResultOutput));
            }

            // The flag-based kinds are checked before the Record type test; RecordPublisher relies
            // on receiving only Record outputs, since it casts to that type.
            switch (runSessionResultOutput)
            {
                case RunSessionResultOutput so when so.IsDevNull:
                    publisher = _devNull;
                    return true;
                case RunSessionResultOutput so when so.IsDirectScalarText:
                    publisher = _directScalarText;
                    return true;
                case RunSessionResultOutput so when so.IsDatasetIntoResultManager:
                    publisher = _dataset;
                    return true;
                case RunSessionResultOutput.Record _:
                    publisher = _recordPublisher;
                    return true;
                // An unrecognised output kind is not an error here; the caller decides what to do
                // when false is returned.
                default:
                    publisher = null;
                    return false;
            }
        }
    }
}

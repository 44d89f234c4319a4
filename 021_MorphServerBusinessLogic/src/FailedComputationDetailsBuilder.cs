/*
 * Turns a finished-computation event into the FailedComputation record that
 * FailedComputationsManager stores, copying its identifiers, times, space, source, initiator and
 * run result.
 */
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Events;
using System;


namespace Morph.Server.BusinessLogic
{
    public static class FailedComputationDetailsBuilder
    {
        public static FailedComputation BuildFrom(ComputationFinishedEvent computationFinishedEvent)
        {
            if (computationFinishedEvent is null)
            {
                throw new ArgumentNullException(nameof(computationFinishedEvent));
            }

            // The event's Timestamp becomes the finish time. ProjectDetails.Value is read
            // directly, so an event whose project details option is None fails here rather than
            // yielding a record.
            return new FailedComputation(
                computationFinishedEvent.EventId,
                computationFinishedEvent.ComputationId,
                computationFinishedEvent.StartTimestamp,
                finishTime: computationFinishedEvent.Timestamp,
                projectDetails: computationFinishedEvent.ProjectDetails.Value,
                spaceName: computationFinishedEvent.SpaceName,
                runSessionSource: computationFinishedEvent.RunSessionSource,
                initiatorContext: computationFinishedEvent.InitiatorContext,
                runResult:  computationFinishedEvent.Result)
                {
                };
        }
    }
}

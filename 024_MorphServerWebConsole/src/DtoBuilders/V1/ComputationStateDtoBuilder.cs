/*
 * Converts an internal computation state into the version-1 DTO sent to web clients. ToDto rejects
 * a null state and wraps the result of _composeStateData, which pattern-matches each state variant
 * to one DTO data case. Several internal states collapse into one external case: Enqueued and
 * Starting both become Starting, FinishedResultPending becomes Running, and TimedOut becomes
 * Canceled. Only Success states read the data tracker, and the retrying flag decides whether a
 * state awaiting retry is shown as Retrying or as Running.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class ComputationStateDtoBuilder
{
  /// <summary>
  /// Throws ArgumentNullException for a null state; the tracker and the flag go unchanged to the
  /// mapping below, which picks the data case.
  /// </summary>
  public static ComputationStateDto ToDto(ComputationState computationState, IDataTracker dataTracker, bool retryingStateSupported)
  {
    if (computationState == null)
    {
      throw new ArgumentNullException(nameof(computationState));
    }
    return new ComputationStateDto
    {
      Data = _composeStateData(computationState, dataTracker, retryingStateSupported)
    };
  }

  private static ComputationStateDataDto _composeStateData(ComputationState computationState, IDataTracker dataTracker, bool retryingStateSupported)
  {
    switch (computationState)
    {
      // A Draft state fails the whole request with a plain Exception, so callers must filter
      // drafts out before they call ToDto.
      case ComputationState.Draft _:
        throw new Exception("Draft computation state should not be exposed externally");
      // Enqueued falls through to the Starting case, so clients see a queued computation and a
      // starting one the same way.
      case ComputationState.Enqueued _:
      case ComputationState.Starting _:
        return new ComputationStateDataDto.Starting();
      case ComputationState.Quarantining _:
        return new ComputationStateDataDto.Quarantining();
      case ComputationState.PullingUploads _:
        return new ComputationStateDataDto.PullingUploads();
      case ComputationState.TransferringUploads _:
        return new ComputationStateDataDto.TransferringUploads();
      case ComputationState.Running _:
        return new ComputationStateDataDto.Running();
      case ComputationState.RetryPending _:
        // When the flag is false, RetryPending yields Running, so clients that do not know the
        // Retrying case see it as still running.
        if (retryingStateSupported)
        {
          return new ComputationStateDataDto.Retrying();
        }
        return new ComputationStateDataDto.Running();
      case ComputationState.Stopping _:
        return new ComputationStateDataDto.Stopping();
      // A computation that has finished but whose result is not yet available is still reported as
      // Running.
      case ComputationState.FinishedResultPending _:
        return new ComputationStateDataDto.Running();
      case ComputationState.TaskFinished taskFinished:
      {
        // Finished carries the token for obtaining the workflow result, together with the finish
        // time.
        return new ComputationStateDataDto.Finished(taskFinished.WorkflowExecutionResult.ResultObtainingToken, taskFinished.FinishTimestamp);
      }
      case ComputationState.Success success:
      {
        ComputationResultSuccessPayload payload = success.Payload;
        // A dataset payload sends its result id with row and column counts, and a scalar sends
        // only its value. A Record payload and an IsNothing payload both become "Nothing", with
        // null value and sizes. Any other payload type throws NotSupportedException. Every Success
        // DTO reads the tracker's type string and track id, so dataTracker must be non-null for
        // Success states.
        if (!payload.IsNothing)
        {
          if (payload is ComputationResultSuccessPayload.DatasetRef datasetRef)
          {
            return new ComputationStateDataDto.Success(success.JournalEntryId.ToString(), datasetRef.resultId, "Dataset", datasetRef.rows, datasetRef.cols, dataTracker.ItemTypeString, dataTracker.ItemTrackId, success.FinishTimestamp);
          }
          if (payload is ComputationResultSuccessPayload.Scalar scalar)
          {
            return new ComputationStateDataDto.Success(success.JournalEntryId.ToString(), scalar.value, "Scalar", null, null, dataTracker.ItemTypeString, dataTracker.ItemTrackId, success.FinishTimestamp);
          }
          if (payload is ComputationResultSuccessPayload.Record)
          {
            return new ComputationStateDataDto.Success(success.JournalEntryId.ToString(), null, "Nothing", null, null, dataTracker.ItemTypeString, dataTracker.ItemTrackId, success.FinishTimestamp);
          }
          throw new NotSupportedException("Type of specified Success payload is not supported");
        }
        return new ComputationStateDataDto.Success(success.JournalEntryId.ToString(), null, "Nothing", null, null, dataTracker.ItemTypeString, dataTracker.ItemTrackId, success.FinishTimestamp);
      }
      case ComputationState.Failure failure:
      {
        // Each error becomes a description plus location text; an error with no location gets an
        // empty string rather than null.
        return new ComputationStateDataDto.Failed(failure.JournalEntryId.ToString(), failure.Errors.Select((MorphError x) => new WorkflowResultErrorInfoDto
        {
          Description = x.Message,
          Location = x.Location?.Description ?? string.Empty
        }).ToList<WorkflowResultErrorInfoDto>(), failure.FinishTimestamp);
      }
      case ComputationState.Canceled canceled:
      {
        return new ComputationStateDataDto.Canceled(canceled.JournalEntryId.ToString(), canceled.FinishTimestamp);
      }
      // TimedOut is reported through the Canceled case, using the same journal entry id and finish
      // time fields.
      case ComputationState.TimedOut timedOut:
      {
        return new ComputationStateDataDto.Canceled(timedOut.JournalEntryId.ToString(), timedOut.FinishTimestamp);
      }
      // A state variant with no case here throws NotSupportedException, so each new variant needs
      // its own case.
      default:
        throw new NotSupportedException("Not supported ComputationState");
    }
  }
}

/*
 * Builds the detailed run-session DTO from a finished-session payload and the worker section. The
 * result and the error and warning counts are copied directly. The XML sections for parameters,
 * errors, warnings and statuses each go to their own collection builder, and the error builder
 * also receives the result value.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;

using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Models;

public static class WorkflowSessionDetailedInfoDtoBuilder
{
    public static WorkflowSessionDetailedInfoDto ToDto
    (
        RunSessionFinishedEventPayloadSection runsessionPayload,
        WorkerDetailsSection workerDetailsSection
    )
    {
        if (workerDetailsSection == null)
        {
            throw new ArgumentNullException(nameof(workerDetailsSection));
        }

        if (runsessionPayload == null)
        {
            throw new ArgumentNullException(nameof(runsessionPayload));
        }

        // Elapsed becomes TimeSpan text; for example, 90500 ms gives "00:01:30.5000000".
        var timeSpan = TimeSpan.FromMilliseconds(runsessionPayload.ElapsedMilliseconds);
        var payload = new WorkflowSessionDetailedInfoDto
        {
            Elapsed = timeSpan.ToString(),
            Result = runsessionPayload.Result,
            ErrorsCount = runsessionPayload.ErrorsCount,
            WarningsCount = runsessionPayload.WarningsCount,
            StartTimestamp = runsessionPayload.StartTimestamp,
            WorkerDetails = WorkerDetailsDtoBuilder.ToDto(workerDetailsSection),
            Parameters = FinishedWorkflowParametersCollectionDtoBuilder.ToDto(runsessionPayload.ParametersXml),
            Errors = FinishedWorkflowErrorsCollectionDtoBuilder.ToDto
            (
                runsessionPayload.Result,
                runsessionPayload.ResultDetailXml
            ),
            Warnings = FinishedWorkflowWarningsCollectionDtoBuilder.ToDto(runsessionPayload.WarningsXml),
            Statuses = FinishedWorkflowStatusesCollectionDtoBuilder.ToDto(runsessionPayload.RecentStatusesXml),
        };

        return payload;
    }
}

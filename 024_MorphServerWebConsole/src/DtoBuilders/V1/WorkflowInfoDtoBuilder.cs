/*
 * Maps a finished run payload to the summary session DTO. It rejects a null payload with
 * ArgumentNullException and copies the result, counts and start timestamp as they are.
 */
using System;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class WorkflowInfoDtoBuilder
    {
        public static WorkflowSessionInfoDto ToDto(RunSessionFinishedEventPayloadSection runsessionPayload)
        {
            if (runsessionPayload == null) throw new ArgumentNullException("runsessionPayload");

            return new WorkflowSessionInfoDto()
            {
                Elapsed = TimeSpan.FromMilliseconds(runsessionPayload.ElapsedMilliseconds).ToString(),
                Result = runsessionPayload.Result,
                ErrorsCount = runsessionPayload.ErrorsCount,
                WarningsCount = runsessionPayload.WarningsCount,
                StartTimestamp = runsessionPayload.StartTimestamp
            };
        }
    }
}

/*
 * Translates an execution state into the DTO state sent to clients. ToDto wraps the result of
 * ToStateDataDto, which tests the state against each known case in turn and returns the first
 * match. Several model states share one DTO state. The finished cases carry a journal entry ID as
 * a string plus a finish timestamp.
 */
using System;
using System.Collections.Generic;
using Morph.FSContracts;
using Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebTaskExecutionStateDtoMapper
    {
        private static WebTaskExecutionStateDataDto ToStateDataDto(WebTaskExecutionState executionState)
        {
            if (executionState == null)
            {
                throw new ArgumentNullException(nameof(executionState));
            }

            WebTaskExecutionState s = executionState;
            // Draft and Pending carry no data, so the flag tests are enough; the remaining cases
            // are matched by type to reach their payloads.
            if (s.IsDraft) return new WebTaskExecutionStateDataDto.Draft();
            if (s.IsPending) return new WebTaskExecutionStateDataDto.Pending();

            // Preparing has no DTO counterpart of its own and is reported as Starting.
            if (s is WebTaskExecutionState.Preparing)
            {
                return new WebTaskExecutionStateDataDto.Starting();
            }

            if (s is WebTaskExecutionState.Starting)
            {
                return new WebTaskExecutionStateDataDto.Starting();
            }

            if (s is WebTaskExecutionState.Running)
            {
                return new WebTaskExecutionStateDataDto.Running();
            }

            if (s is WebTaskExecutionState.Stopping)
            {
                return new WebTaskExecutionStateDataDto.Stopping();
            }

            if (s is WebTaskExecutionState.Success success1)
            {
                return new WebTaskExecutionStateDataDto.Success(
                    success1.Item.journalEntryId.ToString(),
                    success1.Item.finishTimestamp
                );
            }

            // Cancelling is reported as Stopping, so clients see one in-progress stop state for
            // both.
            if (s is WebTaskExecutionState.Cancelling)
            {
                return new WebTaskExecutionStateDataDto.Stopping();
            }

            if (s is WebTaskExecutionState.Canceled canceled)
            {
                return new WebTaskExecutionStateDataDto.Canceled(
                    canceled.Item.journalEntryId.ToString(),
                    canceled.Item.finishTimestamp
                );
            }

            if (s is WebTaskExecutionState.Failed failed1)
            {
                // Here journalEntryId is optional: a present ID is turned into text and an absent
                // one becomes an empty string. The error list passed in this mapping is always
                // empty.
                return new WebTaskExecutionStateDataDto.Failed(
                    failed1.Item.journalEntryId
                        .OptionMap(x => x.ToString())
                        .NoneAsEmptyString(),
                    new List<Morph.Server.Dto.V1.Computations.WorkflowResultErrorInfoDto>(),
                    failed1.Item.finishTimestamp);
            }

            if (s is WebTaskExecutionState.ValidationFailed validationFailed)
            {
                return new WebTaskExecutionStateDataDto.Failed(
                    validationFailed.Item.journalEntryId.ToString(),
                    new List<Morph.Server.Dto.V1.Computations.WorkflowResultErrorInfoDto>(),
                    validationFailed.Item.finishTimestamp);
            }

            // This case has no journal entry or finish time, so it is reported as Failed with an
            // empty ID and a null timestamp.
            if (s is WebTaskExecutionState.GatewayFinalFailed)
            {
                return new WebTaskExecutionStateDataDto.Failed(
                    "",
                    new List<Morph.Server.Dto.V1.Computations.WorkflowResultErrorInfoDto>(),
                    null);
            }

            // Any state kind not matched above ends here, so adding a state to the model means
            // adding a branch before this line.
            throw new NotSupportedException("Specified WebTaskExecutionState not supported");
        }

        public static WebTaskExecutionStateDto ToDto(WebTaskExecutionState executionState)
        {
            return new WebTaskExecutionStateDto
            {
                Data = ToStateDataDto(executionState)
            };
        }
    }
}

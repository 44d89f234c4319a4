/*
 * Maps one web task execution to its DTO: it copies the date and texts, turns the execution ID
 * into a string, hands the state to WebTaskExecutionStateDtoMapper and takes the email from the
 * gateway user identity.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebTaskExecutionDtoMapper
    {
        public static WebTaskExecutionDto ToDto(WebTaskExecution webTaskExecution)
        {
            if (webTaskExecution == null)
            {
                throw new ArgumentNullException(nameof(webTaskExecution));
            }

            return new WebTaskExecutionDto
            {
                State = WebTaskExecutionStateDtoMapper.ToDto(webTaskExecution.State),
                CreationDate = webTaskExecution.CreationDate,
                ExecutionId = webTaskExecution.ExecutionId.AsString(),
                StatusText = webTaskExecution.StatusText,
                WebTaskName = webTaskExecution.WebTaskName,
                WebUserEmail = webTaskExecution.GatewayUserIdentity.Email
            };
        }
    }
}

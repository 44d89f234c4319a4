/*
 * Converts web task data between the stored entity, the update and create request DTOs, and the
 * WebTaskUpdateData model. ToUpdateDto fills an update request from an entity by calling the
 * visibility, parameter, project, result and message mappers. ToContentData turns an update
 * request back into WebTaskUpdateData. ToCreateWebTask pairs the space name with content built
 * from a create request and fills defaults for its optional parts.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebTaskUpdateDtoMapper
    {
        /// <summary>
        /// webTask is not null-checked, so a null entity or configuration throws
        /// NullReferenceException when its members are read.
        /// </summary>
        public static WebTaskUpdateRequestDto ToUpdateDto(WebTaskEntity webTask)
        {
            return new WebTaskUpdateRequestDto
            {
                ResultConfiguration =
                    WebTaskResultConfigurationDtoBuilder.ToDto(webTask.Configuration.SuccessBehaviour),
                Name = webTask.Configuration.Name,
                Visibility = WebTaskVisibilityDtoBuilder.ToDto(webTask.Configuration.Visibility),
                Parameters = UpdateParametersConfigurationMapper.ToUpdateDto(webTask.Configuration.ParameterBindings),
                Project = WebTaskProjectDtoBuilder.ToUpdateDto(webTask.Project),
                Description = MessageTextDtoMapper.ToDto(webTask.Configuration.Description)
            };
        }

        public static WebTaskUpdateData ToContentData(WebTaskUpdateRequestDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            return new WebTaskUpdateData(
                dto.Name,
                WebTaskVisibilityDtoBuilder.ToModel(dto.Visibility.Value),
                MessageTextDtoMapper.ToModel(dto.Description),
                UpdateParametersConfigurationMapper.ToModel(dto.Project, dto.Parameters),
                WebTaskResultConfigurationDtoBuilder.ToModel(dto.ResultConfiguration)
            );
        }

        public static CreateWebTask ToCreateWebTask(IServerSpace space, WebTaskCreateRequestDto requestDto)
        {
            if (space == null)
            {
                throw new ArgumentNullException(nameof(space));
            }

            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            // The task is created in the space named by space.Name, with content built by the
            // private overload below.
            return new CreateWebTask(space.Name, ToContentData(requestDto));
        }

        /// <summary>
        /// Unlike the update overload, this one gives missing optional parts defaults. A null
        /// description becomes empty plain text, and null parameters become a configuration built
        /// from F# option None, false and an empty binding array. A null result configuration
        /// becomes DoNothing. Visibility is read directly.
        /// </summary>
        private static WebTaskUpdateData ToContentData(WebTaskCreateRequestDto requestDto)
        {
            return new WebTaskUpdateData(
                requestDto.Name,
                WebTaskVisibilityDtoBuilder.ToModel(requestDto.Visibility),
                requestDto.Description != null
                    ? MessageTextDtoMapper.ToModel(requestDto.Description)
                    : MessageText.PlainTextEmpty(),
                requestDto.Parameters != null
                    ? UpdateParametersConfigurationMapper.ToModel(requestDto.Project, requestDto.Parameters)
                    : new UpdateParametersConfiguration(Microsoft.FSharp.Core.FSharpOption<string>.None, false, new ConfigureParameterBinding[0]),
                requestDto.ResultConfiguration != null
                    ? WebTaskResultConfigurationDtoBuilder.ToModel(requestDto.ResultConfiguration)
                    : WebTaskSuccessBehaviour.DoNothing()
            );
        }
    }
}

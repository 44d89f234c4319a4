/*
 * Converts between the web task's success behaviour and its result configuration DTO, in both
 * directions. Each of the three behaviours maps to exactly one message type. Every case carries a
 * message text, so the text travels with the kind both ways.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebTaskResultConfigurationDtoBuilder
    {
        public static WebTaskResultConfigurationDto ToDto(WebTaskSuccessBehaviour successBehaviour)
        {
            // There is no null check here: a null behaviour matches none of the type tests and
            // ends in NotSupportedException rather than ArgumentNullException.
            if (successBehaviour is WebTaskSuccessBehaviour.Nothing nothing)
            {
                return new WebTaskResultConfigurationDto()
                {
                    SuccessMessage =
                        MessageTextDtoMapper.ToDto(nothing.preservedText),
                    SuccessMessageType =
                        WebTaskSuccessMessageTypeDto.NoMessage
                };
            }

            if (successBehaviour is WebTaskSuccessBehaviour.RenderMessage renderMessage)
            {
                return new WebTaskResultConfigurationDto()
                {
                    SuccessMessage =
                        MessageTextDtoMapper.ToDto(renderMessage.messageText),
                    SuccessMessageType =
                        WebTaskSuccessMessageTypeDto.PredefinedSuccessMessage
                };
            }

            if (successBehaviour is WebTaskSuccessBehaviour.UseLastStatusMessage useLast)
            {
                return new WebTaskResultConfigurationDto()
                {
                    SuccessMessage =
                        MessageTextDtoMapper.ToDto(useLast.preservedText),
                    SuccessMessageType =
                        WebTaskSuccessMessageTypeDto.LastStatusMessage
                };
            }

            throw new NotSupportedException();
        }
        
        public static WebTaskSuccessBehaviour ToModel(WebTaskResultConfigurationDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            switch (dto.SuccessMessageType)
            {
                // Each message type picks the matching behaviour constructor, and the text is
                // converted the same way in all three cases.
                case WebTaskSuccessMessageTypeDto.NoMessage:
                    return WebTaskSuccessBehaviour.NewNothing(
                        MessageTextDtoMapper.ToModel(dto.SuccessMessage));
                case WebTaskSuccessMessageTypeDto.PredefinedSuccessMessage:
                    return WebTaskSuccessBehaviour.NewRenderMessage(
                        MessageTextDtoMapper.ToModel(dto.SuccessMessage));
                case WebTaskSuccessMessageTypeDto.LastStatusMessage:
                    return WebTaskSuccessBehaviour.NewUseLastStatusMessage(
                        MessageTextDtoMapper.ToModel(dto.SuccessMessage));
                // A SuccessMessageType value outside the three named ones, such as an undefined
                // integer cast to the enum, throws here.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}

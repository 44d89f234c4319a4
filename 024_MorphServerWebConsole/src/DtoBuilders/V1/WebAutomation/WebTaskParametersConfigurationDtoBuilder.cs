/*
 * Builds the DTO describing a web task's parameters. Each binding of a parameter to a value source
 * becomes an item carrying the parameter's name, display name, note, source kind and typed
 * details. Map picks the source kind and which string value to show. The two private factories
 * then run TaskDtoBuilder.Detect on that value to build the typed details, and items keep the
 * order of ParametersBindings.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebTaskParametersConfigurationDtoBuilder
    {
        public static WebTaskParametersConfigurationDto ToDto(WebTaskParametersConfiguration model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return new WebTaskParametersConfigurationDto
            {
                ShowDefaultParameterValues = model.ShowDefaultParameterValues,
                Items = model.ParametersBindings.Select(Map).ToArray()
            };
        }

        /// <summary>
        /// Uses the parameter's own StringValue as the value shown, which suits sources that supply
        /// no value of their own.
        /// </summary>
        private static WebTaskParameterDto newParameter(
            WebTaskParameterBindingSourceTypeDto bindingSourceTypeDto,
            MorphParameter param)
        {
            ProjectTypedParameterDetailsDto detailsDto = TaskDtoBuilder.Detect(
                param,
                param.StringValue,
                TaskDtoBuilder.ParameterConversationMode.Extended);

            return new WebTaskParameterDto(param.Name, detailsDto)
            {
                DisplayName = param.DisplayName,
                BindingSourceType = bindingSourceTypeDto,
                Note = param.Note
            };
        }

        /// <summary>
        /// Same as newParameter, except that stringValue rather than the parameter's StringValue is
        /// passed to Detect, so the details reflect the binding's value.
        /// </summary>
        private static WebTaskParameterDto newParameterWithValueOverride(
            WebTaskParameterBindingSourceTypeDto bindingSourceTypeDto,
            MorphParameter param,
            string stringValue)
        {
            ProjectTypedParameterDetailsDto detailsDto = TaskDtoBuilder.Detect(
                param,
                stringValue,
                TaskDtoBuilder.ParameterConversationMode.Extended);

            return new WebTaskParameterDto(param.Name, detailsDto)
            {
                DisplayName = param.DisplayName,
                BindingSourceType = bindingSourceTypeDto,
                Note = param.Note
            };
        }

        /// <summary>
        /// Chooses the source kind and value for one binding. The five sources that carry no value
        /// keep the parameter's stored value, while AssignedByUser and ConstantValue pass their own
        /// string instead. For example, a ConstantValue binding with value "5" yields details
        /// detected from "5", whatever the parameter's StringValue is.
        /// </summary>
        private static WebTaskParameterDto Map(WebTaskParameterBinding parameterBinding)
        {
            if (parameterBinding == null)
            {
                throw new ArgumentNullException(nameof(parameterBinding));
            }

            WebTaskParameterBindingSource source = parameterBinding.BindingSource;

            if (source.IsNotProvided)
            {
                return newParameter(WebTaskParameterBindingSourceTypeDto.NotProvided, parameterBinding.Parameter);
            }

            if (source.IsWebUserIp)
            {
                return newParameter(WebTaskParameterBindingSourceTypeDto.WebUserIp, parameterBinding.Parameter);
            }

            if (source.IsWebUserIpV6)
            {
                return newParameter(WebTaskParameterBindingSourceTypeDto.WebUserIpV6, parameterBinding.Parameter);
            }

            if (source.IsWebUserAgent)
            {
                return newParameter(WebTaskParameterBindingSourceTypeDto.WebUserAgent, parameterBinding.Parameter);
            }

            if (source.IsWebUserEmail)
            {
                return newParameter(WebTaskParameterBindingSourceTypeDto.WebUserEmail, parameterBinding.Parameter);
            }

            if (source is WebTaskParameterBindingSource.AssignedByUser assigned)
            {
                return newParameterWithValueOverride(
                    WebTaskParameterBindingSourceTypeDto.AssignedByUser,
                    parameterBinding.Parameter,
                    assigned.defaultValue);
            }

            if (source is WebTaskParameterBindingSource.ConstantValue constant)
            {
                return newParameterWithValueOverride(
                    WebTaskParameterBindingSourceTypeDto.ConstantValue,
                    parameterBinding.Parameter,
                    constant.value);
            }

            // An unknown source is reported to clients as NotProvided rather than failing the
            // mapping.
            if (source is WebTaskParameterBindingSource.UnknownSource)
            {
                return newParameter(WebTaskParameterBindingSourceTypeDto.NotProvided, parameterBinding.Parameter);
            }

            // Reached only by a source kind that none of the checks above match.
            throw new NotSupportedException();
        }
    }
}

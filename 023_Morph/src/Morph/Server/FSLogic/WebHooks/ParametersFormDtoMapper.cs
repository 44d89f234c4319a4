/*
 * Converts Morph task parameters into parameter DTOs for the gateway's web task form.
 * EvaluateParameterDto decides from a binding whether the parameter appears at all, and builds the
 * value behaviour from the binding's default value. It then calls ToParameterDto, which picks the
 * DTO kind by the parameter's runtime type and applies that parameter's labeler. Kinds with no
 * form field give None rather than a DTO.
 */
using System;
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    internal static class ParametersFormDtoMapper
    {
        /// <summary>
        /// Map Model.MilestonedTask.Parameter into Parameter DTO type and set parameter value as defalt
        /// </summary>
        internal static FSharpOption<BaseWebTaskParameterDto> ToParameterDto(MorphParameter parameter, ParameterValueBehaviour parameterValueBehavior)
        {
            // Every supported case takes two steps: it creates the base DTO for its kind, then
            // passes that DTO through the delegate returned by CreateParameterLabeler for the same
            // parameter.
            BaseWebTaskParameterDto baseDto;
            switch (parameter)
            {
                // File and folder paths become single-line text fields; only text parameters carry
                // their own multiline flag.
                case MorphParameterFilePath p:
                    baseDto = ParameterDtoFactory.CreateTextParameter(parameterValueBehavior, p.name, false);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                case MorphParameterText p:
                    baseDto = ParameterDtoFactory.CreateTextParameter(parameterValueBehavior, p.name, p.multiline);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                case MorphParameterFolderPath p:
                    baseDto = ParameterDtoFactory.CreateTextParameter(parameterValueBehavior, p.name, false);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                case MorphParameterCheckbox p:
                    baseDto = ParameterDtoFactory.CreateCheckboxParameter(parameterValueBehavior, p.name);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                case MorphParameterDate p:
                    baseDto = ParameterDtoFactory.CreateDatePickerParameter(parameterValueBehavior, p.name);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                // Calculated parameters produce no form field, so the caller gets None.
                case MorphParameterCalculated _:
                    return FSharpOption<BaseWebTaskParameterDto>.None;

                case MorphParameterFixedList p:
                    baseDto = ParameterDtoFactory.CreateFixedListParameter(parameterValueBehavior, p.name, p.possibleValues);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                case MorphParameterMultipleChoice p:
                    baseDto = ParameterDtoFactory.CreateMultipleChoiceParameter(parameterValueBehavior, p.name, p.separator, p.possibleValues);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                // Upload parameters are built from the whole parameter and do not receive the
                // value behaviour.
                case MorphParameterUploads p:
                    baseDto = ParameterDtoFactory.CreateFileParameter(p);
                    return FSharpOption<BaseWebTaskParameterDto>.Some(ParameterDtoFactory.CreateParameterLabeler(p).Invoke(baseDto));

                // Column selectors, like calculated parameters, are left out of the form.
                case MorphParameterColumnSelector _:
                    return FSharpOption<BaseWebTaskParameterDto>.None;

                case MorphParameterUnsupported p:
                    throw new Exception($"Not Supported parameter type for parameter {p.name}");

                // Reached for any other parameter type, including a null parameter, since type
                // patterns never match null.
                default:
                    throw new Exception("Not Supported parameter type");
            }
        }

        /// <summary>
        /// Map Model.WebTaskParameterBinding into Parameter DTO type
        /// </summary>
        internal static FSharpOption<BaseWebTaskParameterDto> EvaluateParameterDto(bool showDefaultParameterValues, WebTaskParameterBinding webTaskParameterBinding)
        {
            // Only bindings whose source is AssignedByUser reach the form; any other source
            // returns None. The binding's default value and showDefaultParameterValues together
            // form the behaviour handed to ToParameterDto.
            if (webTaskParameterBinding.bindingSource is WebTaskParameterBindingSource.AssignedByUser bs)
            {
                string defaultValue = bs._defaultValue;
                return ToParameterDto(webTaskParameterBinding.parameter, ParameterDtoFactory.CreateParameterValueBehaviour(showDefaultParameterValues, defaultValue));
            }
            return FSharpOption<BaseWebTaskParameterDto>.None;
        }
    }
}

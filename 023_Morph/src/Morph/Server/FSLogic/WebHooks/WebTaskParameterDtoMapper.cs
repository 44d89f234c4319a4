/*
 * Converts one decoded web-task parameter DTO into a name and string value pair for a submission.
 * Unrecognised kinds return None so the caller can filter them out.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Models.WebTasks;
    using Morph.WebHook.ApiModels.WebTask;

    internal static class WebTaskParameterDtoMapper
    {
        internal static FSharpOption<GatewayWebTaskSubmittedParameter> ToModel2(BaseWebTaskParameterDto parameterDto)
        {
            // Type patterns never match null, so a null parameterDto also reaches the default
            // branch and yields None.
            switch (parameterDto)
            {
                case TextOrNumberParameterDto typedDto:
                    return FSharpOption<GatewayWebTaskSubmittedParameter>.Some(new GatewayWebTaskSubmittedParameter(typedDto.Name, typedDto.DefaultValue));
                case DatePickerParameterDto typedDto:
                    return FSharpOption<GatewayWebTaskSubmittedParameter>.Some(new GatewayWebTaskSubmittedParameter(typedDto.Name, typedDto.DefaultValue));
                case CheckboxParameterDto typedDto:
                    // Checkbox values are booleans and become single letters: true gives "Y" and
                    // false gives "N".
                    return FSharpOption<GatewayWebTaskSubmittedParameter>.Some(
                        new GatewayWebTaskSubmittedParameter(typedDto.Name, typedDto.DefaultValue ? "Y" : "N"));
                case MultipleChoiceParameterDto typedDto:
                    return FSharpOption<GatewayWebTaskSubmittedParameter>.Some(new GatewayWebTaskSubmittedParameter(typedDto.Name, typedDto.DefaultValue));
                case FixedListParameterDto typedDto:
                    return FSharpOption<GatewayWebTaskSubmittedParameter>.Some(new GatewayWebTaskSubmittedParameter(typedDto.Name, typedDto.DefaultValue));
                case FileParameterDto typedDto:
                    // File parameters keep only their name, and the value is always an empty
                    // string.
                    return FSharpOption<GatewayWebTaskSubmittedParameter>.Some(new GatewayWebTaskSubmittedParameter(typedDto.Name, ""));
                default:
                    return FSharpOption<GatewayWebTaskSubmittedParameter>.None;
            }
        }
    }
}

/*
 * Turns a web-task execution DTO into the parameters and request metadata submitted with it,
 * wrapped in an F# option so callers can tell an execution without a payload from a decoded one.
 * The client decrypts the form, each parameter goes through WebTaskParameterDtoMapper.ToModel2,
 * and the request part goes through GatewayWebTaskSubmissionMetadataDtoMapper.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using System.Linq;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Models.WebTasks;
    using Morph.WebHook.ApiModels.WebTask;
    using Morph.WebHook.Client;

    internal static partial class GatewayWebTaskExecutionModelMapper
    {
        internal static FSharpOption<GatewayWebTaskSubmissionData> decodeParamsAndMeta(IWebTaskExecutionClient apiClient, WebTaskExecutionDto dto)
        {
            // With no encrypted payload there is nothing to decrypt, so None is returned before
            // DecryptForm is called.
            if (dto.EncryptedParameters == null)
            {
                return FSharpOption<GatewayWebTaskSubmissionData>.None;
            }

            var decodedParametersForm = apiClient.DecryptForm(dto);

            // ToModel2 yields None for parameter kinds it does not recognise, and F# represents
            // None as null, so the Where drops those and Value unwraps the rest in their original
            // order.
            var submittedParameters =
                decodedParametersForm.Parameters
                    .Select(WebTaskParameterDtoMapper.ToModel2)
                    .Where(parameter => parameter != null)
                    .Select(parameter => parameter.Value)
                    .ToArray();

            var submittedMetadata = GatewayWebTaskSubmissionMetadataDtoMapper.ToModel(decodedParametersForm.Request);

            var submittedData = new GatewayWebTaskSubmissionData(submittedParameters, submittedMetadata);
            return FSharpOption<GatewayWebTaskSubmissionData>.Some(submittedData);
        }
    }
}

/*
 * Assembles the web-automation view of a project: which web tasks already use it, editor and
 * signature details from its signature check, and its assignable parameters. ToDto validates both
 * inputs and then builds each section. The two local static functions below the return convert
 * parameters and pull out the signature text.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

using System;
using System.Linq;

using Morph.CSContracts.ProjectSignatures;
using Morph.Server.Dto.V1.WebAutomation;
using Morph.Server.Dto.V1.WebAutomation.Project;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models;
using Morph.Server.Dto.V1.Projects;
using static Morph.Server.WebConsole.DtoBuilders.V1.TaskDtoBuilder;

public static class ProjectInfoResponseDtoMapper
{
    public static WebAutomationProjectInfoResponseDto ToDto
    (
        WebTaskAggregated[] sameProjectWebTasks,
        MorphProjectDetails projectDetails
    )
    {
        if (sameProjectWebTasks == null)
        {
            throw new ArgumentNullException(nameof(sameProjectWebTasks));
        }

        if (projectDetails == null)
        {
            throw new ArgumentNullException(nameof(projectDetails));
        }

        var response = new WebAutomationProjectInfoResponseDto
        {
            ProjectSharing = sameProjectWebTasks
                .Select(x =>
                    new WebTaskRefDto(x.WebTaskId.AsString(), x.WebTask.Configuration.Name))
                .ToArray(),
            EditorInfo = EditorInfoDtoBuilder.ToDto(projectDetails.ProjectSignatureVerificationResult),
            Signature = ExtractSignature(projectDetails.ProjectSignatureVerificationResult),
            Parameters = projectDetails.AssignableParameters.Select(BuildProjectParameter).ToArray(),
        };

        return response;

        static MorphProjectParameterItemDto BuildProjectParameter(MorphParameter param)
        {
            // Detect comes from TaskDtoBuilder through the static using. It derives the
            // parameter's value details from its string value in Extended conversion mode, and the
            // note and display name are then copied on top.
            var details = Detect(param, param.StringValue, ParameterConversationMode.Extended);
            return new MorphProjectParameterItemDto(param.Name, details)
            {
                Note =  param.Note,
                DisplayName = param.DisplayName,
            };
        }

        static string ExtractSignature(ProjectSignatureVerificationResult projectDetailsProjectSignatureVerificationResult)
        {
            // Only a valid signature contributes text; every other verification outcome yields an
            // empty string.
            if (projectDetailsProjectSignatureVerificationResult is ProjectSignatureVerificationResult.ValidSignature validSignature)
            {
                return validSignature.SignatureString;
            }

            return string.Empty;
        }
    }
}

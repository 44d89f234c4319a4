/*
 * Builds the project info DTO from project details and maps project-loading exceptions to HTTP
 * error results. Each assignable parameter is typed by TaskDtoBuilder.Detect in extended
 * conversion mode, and editor info comes from the project's signature verification result.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class MorphProjectInfoDtoBuilder
    {
        public static MorphProjectInfoDto ToDto(MorphProjectDetails projectDetails)
        {
            var dto = new MorphProjectInfoDto();

            foreach (var p in projectDetails.AssignableParameters)
            {
                // The parameter's type is detected from its string value, using the Extended
                // conversion mode.
                var typedParameterType = TaskDtoBuilder.Detect(p, p.StringValue, TaskDtoBuilder.ParameterConversationMode.Extended);
                dto.Parameters.Add(new MorphProjectParameterItemDto(p.Name, typedParameterType)
                {
                    Note = p.Note,
                    DisplayName = p.DisplayName
                });
            }

            dto.EditorInfo = EditorInfoDtoBuilder.ToDto(projectDetails.ProjectSignatureVerificationResult);
            
            return dto;
        }
        
        /// <summary>
        /// FileNotFoundException becomes 404 and UnauthorizedAccessException becomes 403. Any other
        /// exception becomes a general error carrying its message. Exceptions are matched by type,
        /// so derived types follow the same branches.
        /// </summary>
        public static ObjectResult MapException(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException(nameof(ex));
            }
            
            switch (ex)
            {
                case FileNotFoundException _:
                    return ErrorResponseBuilder.NotFound("Project not found");
                case UnauthorizedAccessException _:
                    return ErrorResponseBuilder.Forbidden("Access to file is forbidden");
                default:
                    return ErrorResponseBuilder.GeneralError(ex.Message);
            }
        }
    }
}

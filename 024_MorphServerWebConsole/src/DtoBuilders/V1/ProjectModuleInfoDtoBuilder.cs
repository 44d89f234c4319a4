/*
 * Converts a project module description into its V1 DTO. Each parameter's raw string value is
 * turned into typed details by TaskDtoBuilder.Detect in extended mode. A null model throws
 * ArgumentNullException.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    using System;
    using System.Linq;
    using Morph.Server.Dto.V1.CustomApiServer.Project;
    using Morph.Server.Dto.V1.Projects;
    using Morph.Server.FSLogic.Models;

    public static class ProjectModuleInfoDtoBuilder
    {
        public static ProjectModuleInfoDto ToDto(MorphProjectModuleInfo model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            return new ProjectModuleInfoDto()
            {
                ModuleName = model.ModuleName,
                IsDefault = model.IsDefault,
                Parameters = model.Parameters.Select(param =>
                {
                    // Detect receives both the parameter and its StringValue. Its result becomes
                    // the typed part of the item, while Note and DisplayName are copied alongside
                    // unchanged.
                    var typedDetails = TaskDtoBuilder.Detect(param, param.StringValue, TaskDtoBuilder.ParameterConversationMode.Extended);
                    return new MorphProjectParameterItemDto(param.Name, typedDetails)
                    {
                        Note = param.Note,
                        DisplayName = param.DisplayName,
                    };
                
                }).ToArray()
            };
        }
    }
}

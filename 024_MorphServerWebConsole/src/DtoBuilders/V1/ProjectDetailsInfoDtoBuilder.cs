/*
 * Builds the V1 project-details DTO from an optional F# value and returns null when no value is
 * present. Both overloads fill the same three fields, one from a details section and one from
 * project details.
 */
using System.IO;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class ProjectDetailsInfoDtoBuilder
{
    public static global::Morph.Server.Dto.V1.Projects.ProjectDetailsInfoDto ToDto(Microsoft.FSharp.Core.FSharpOption<ProjectDetailsSection> projectDetailsSection)
    {
        if (projectDetailsSection.IsNone())
        {
            return null;
        }

        var details = projectDetailsSection.Value;
        // ProjectName is the path's file name without its extension, so Reports/Sales.morph gives
        // Sales. The optional edit timestamp becomes a nullable value through AsNullable.
        return new Morph.Server.Dto.V1.Projects.ProjectDetailsInfoDto()
        {
            ProjectPath = details.ProjectPath, 
            ProjectName = Path.GetFileNameWithoutExtension(details.ProjectPath),
            ProjectLastEdited = details.ProjectLastEditedTimestamp.AsNullable()
        };
    }
    
    /// <summary>
    /// Uses Match rather than an explicit IsNone check. The second branch turns None into null.
    /// </summary>
    public static Morph.Server.Dto.V1.Projects.ProjectDetailsInfoDto ToDto(Microsoft.FSharp.Core.FSharpOption<ProjectDetails> projectDetails)
    {
        return projectDetails.Match(
            p => new Morph.Server.Dto.V1.Projects.ProjectDetailsInfoDto()
            {
                ProjectPath = p.ProjectPath,
                ProjectName = Path.GetFileNameWithoutExtension(p.ProjectPath),
                ProjectLastEdited = p.ProjectLastEditedTimestamp.AsNullable()
            },
            () => null);
    }
}

/*
 * Carries a project's shared endpoint references, module list and editor information as plain
 * settable response properties.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.Projects;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    public class ProjectInfoResponseDto
    {
        public ApiEndpointRefDto[] ProjectSharing { get; set; }
        public ProjectModuleInfoDto[] Modules { get; set; }
        public EditorInfoDto EditorInfo { get; set; }
    }
}

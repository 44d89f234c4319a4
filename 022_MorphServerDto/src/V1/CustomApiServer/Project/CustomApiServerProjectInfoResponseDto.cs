using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.Projects;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Represent the response to the request for the custom api server project info.
    /// </summary>
    public class CustomApiServerProjectInfoResponseDto
    {
        /// <summary>
        /// Endpoints that the project referred from non-whitelisted mounting points are shared with.
        /// </summary>
        public ApiEndpointRefDto[] ProjectSharing { get; set; }

        /// <summary>
        /// The modules defined in the project.
        /// </summary>
        public ProjectModuleInfoDto[] Modules { get; set; }

        /// <summary>
        /// Gets or sets the editor info.
        /// </summary>
        public EditorInfoDto EditorInfo { get; set; }
    }
}

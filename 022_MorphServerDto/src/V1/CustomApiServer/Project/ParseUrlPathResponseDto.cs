using Morph.Server.Dto.V1.CustomApiServer.Endpoints;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Represents a definition of response to parse url path.
    /// </summary>
    public sealed class ParseUrlPathResponseDto
    {
        /// <summary>
        /// Gets or sets a public url definition.
        /// </summary>
        public ApiEndpointPublicUrlDto PublicUrl { get; set; }
    }
}

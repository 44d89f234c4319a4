using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Represents a definition of request to parse url path.
    /// </summary>
    public sealed class ParseUrlPathRequestDto
    {
        /// <summary>
        /// Gets or sets a url path to parse from.
        /// </summary>
        [Required]
        [MinLength(1)]
        public string UrlPath { get; set; }
    }
}

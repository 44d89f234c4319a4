/*
 * Request and response shapes for web automation project information; the request's fields are
 * checked by data-annotation attributes.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.WebAutomation.Project
{
    /// <summary>
    /// Information about project/subproject
    /// </summary>
    public class ProjectInfoRequestDto
    {
        /// <summary>
        /// Required, 1 to 1000 characters, and must also satisfy the fully qualified path
        /// validator.
        /// </summary>
        [ Required, MinLength(1), MaxLength(1000), FullyQualifiedPathRequired ]
        public string ProjectPath { get; set; }

        /// <summary>
        /// Optional because it lacks Required, but a supplied value must be 1 to 1000 characters.
        /// </summary>
        [ MinLength(1), MaxLength(1000) ]
        public string WebTaskId { get; set; }
    }
    
    public class ProjectInfoResponseDto
    {
        public WebTaskRefDto[] ProjectSharing { get; set; }
        public MorphProjectParameterItemDto[] Parameters { get; set; }
        public EditorInfoDto EditorInfo { get; set; }

        /// <summary>
        /// Project signature
        /// </summary>
        public string Signature { get; set; }
    }
}

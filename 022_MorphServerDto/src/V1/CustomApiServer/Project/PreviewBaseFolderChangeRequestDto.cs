using Morph.Server.Dto.Validators;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Represents request payload to preview changes to the base folder used by the API environment.
    /// </summary>
    public sealed class PreviewBaseFolderChangeRequestDto
    {
        /// <summary>
        /// Fully qualified path to environment files folder. Can either be within base folder or outside of it.
        /// Based on that paths might be additionaly validated to determin if server workflows needs to be changed as well, i.e. if path is is whitelisted.
        /// </summary>
        [Required]
        [MaxLength(1000)]
        [MinLength(1)]
        [FullyQualifiedPathRequired]
        public string EnvironmentFilesPath { get; set; }
    }
}

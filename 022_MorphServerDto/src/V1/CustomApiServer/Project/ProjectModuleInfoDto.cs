using Morph.Server.Dto.V1.Projects;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Represents a runtime module.
    /// </summary>
    public sealed class ProjectModuleInfoDto
    {
        /// <summary>
        /// Gets or sets the module name.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the module is default.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets the parameters of the module.
        /// </summary>
        public MorphProjectParameterItemDto[] Parameters { get; set; }
    }
}

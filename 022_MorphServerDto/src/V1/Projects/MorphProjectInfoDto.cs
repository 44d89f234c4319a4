using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Projects
{
    /// <summary>
    /// Information about the Morph project.
    /// </summary>
    public class MorphProjectInfoDto
    {
        /// <summary>
        /// Constructs a new instance of <see cref="MorphProjectInfoDto"/>. 
        /// </summary>
        public MorphProjectInfoDto()
        {
            // Both start non-null, so a new object serializes with an empty list and empty editor
            // info.
            Parameters = new List<MorphProjectParameterItemDto>();
            EditorInfo = new EditorInfoDto();
        }

        /// <summary>
        /// Gets a list of <see cref="MorphProjectParameterItemDto"/>.
        /// </summary>
        public List<MorphProjectParameterItemDto> Parameters { get; set; }
        
        /// <summary>
        /// Gets an editor information of the <see cref="MorphProjectInfoDto"/> class.
        /// </summary>
        public EditorInfoDto EditorInfo { get; set; }
    }
}

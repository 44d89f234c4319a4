using System;

namespace Morph.Server.BusinessLogic.Model
{
    public class JobDocumentation
    {
        /// <summary>
        /// Saved space documentation job file marker
        /// </summary>
        public Guid JobId { get; set; }

        /// <summary>
        /// Is documentation generated
        /// </summary>
        public bool IsGenerated { get; set; }

        /// <summary>
        /// When doc was updated last
        /// </summary>
        public DateTime? DocLastUpdated { get; set; }

        /// <summary>
        /// Contains generation error, or empty string - if no error available
        /// </summary>
        public string GenerationError { get; set; } = string.Empty;

        /// <summary>
        /// Physical file location
        /// </summary>
        public string PhysicalFileLocation { get; set; } = string.Empty;
    }
}

/*
 * Holds one job's documentation state as settable properties; both strings start empty rather than
 * null, and the update time may be absent.
 */
using System;

namespace Morph.Server.WebConsole.ViewModels
{
    public class JobDocViewModel
    {
        public string JobId { get; set; } = string.Empty;

        public bool IsGenerated { get; set; }

        public DateTime? DocLastUpdated { get; set; }

        public string GenerationError { get; set; } = string.Empty;

        public int ParametersCount { get; set; }
    }
}

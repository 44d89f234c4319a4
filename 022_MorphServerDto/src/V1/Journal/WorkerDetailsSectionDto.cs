using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// Contains information about a worker used to execute a given workflow.
    /// </summary>
    public sealed class WorkerDetailsSectionDto
	{
        /// <summary>
        /// GUID of the worker, if any.
        /// </summary>
        [JsonProperty("workerGuid")]
        public Guid WorkerGuid { get; set; }
        
        /// <summary>
        /// Worker label, if any.
        /// </summary>
        [JsonProperty("workerLabel")]
        public string WorkerLabel { get; set; }
	}
}

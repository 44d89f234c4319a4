using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a brief information about the workflow, including it's result.
	/// </summary>
	public class WorkflowSessionInfoDto
	{
        /// <summary>
        /// Time when the workflow has been started.
        /// </summary>
        [JsonProperty("startTimestamp")]
        public DateTime StartTimestamp { get; set; }
        
        /// <summary>
        /// Human readable elapsed time, like '2h 23m 12s'
        /// </summary>
        [JsonProperty("elapsed")]
        public string Elapsed { get; set; }
        
        /// <summary>
        /// Number of warnings cached.
        /// </summary>
        [JsonProperty("warningsCount")]
        public int WarningsCount { get; set; }
        
        /// <summary>
        /// Number of errors cached.
        /// </summary>
        [JsonProperty("errorsCount")]
        public int ErrorsCount { get; set; }

        /// <summary>
        /// Final result of running the workflow.
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }
	}
}

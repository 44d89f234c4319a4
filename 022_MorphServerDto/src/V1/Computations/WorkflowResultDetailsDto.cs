using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Computations
{
    /// <summary>
    /// Workflow reuslt details (for a single task)
    /// </summary>
    public sealed class WorkflowResultDetailsDto
    {
        /// <summary>
        /// ID of the journal entry, containing compilation/execution errors.
        /// <para>
        /// NOTE: This field is acquired from the LibManager journal database, and thus - can be unavailable, 
        ///       if the journal entry has been deleted for any reason
        /// </para>
        /// </summary>
        [JsonProperty("journalEntryId")]
        public string JournalEntryId { get; set; }

        /// <summary>
        /// URL to the journal entry, containing compilation/execution errors.
        /// <para>
        /// NOTE: This field is acquired from the LibManager journal database, and thus - can be unavailable, 
        ///       if the journal entry has been deleted for any reason
        /// </para>
        /// </summary>
        [JsonProperty("journalEntryUrl")]
        public string JournalEntryUrl { get; set; }

        /// <summary>
        /// Task execution finish date-time
        /// </summary>
        [JsonProperty("finishedTime")]
        public DateTime FinishedTime { get; set; }

        /// <summary>
        /// Space name
        /// </summary>
        [JsonProperty("spaceName")]
        public string SpaceName { get; set; }

        /// <summary>
        /// Result value
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// List of errors, if any occured during failed task execution. 
        /// Empty/Null if no errors occured
        /// </summary>
        [JsonProperty("errors")]
        public List<WorkflowResultErrorInfoDto> Errors { get; set; } = new List<WorkflowResultErrorInfoDto>();
    }

    /// <summary>
    /// Workflow reuslt details (for a single task)
    /// </summary>
    public sealed class WorkflowResultErrorInfoDto
    {
        /// <summary>
        /// Error description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional error location (like python '*.py)
        /// </summary>
        [JsonProperty("location")]
        public string Location { get; set; }
    }
}

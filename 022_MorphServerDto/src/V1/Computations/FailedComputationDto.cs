using Morph.Server.Dto.V1.Events;
using Morph.Server.Dto.V1.Projects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Computations
{
    /// <summary>
    /// DTO for failed computations
    /// </summary>
    public sealed class FailedComputationDto
    {
        /// <summary>
        /// Computation end time
        /// </summary>
        [JsonProperty("finishedTime")]
        public DateTime FinishedTime { get; set; }

        /// <summary>
        /// Computation ID
        /// </summary>
        [JsonProperty("computationId")]
        public string ComputationId { get; set; }

        /// <summary>
        /// ID of the journal entry, containing execution errors.
        /// <para>
        /// NOTE: This field is acquired from the journal database, and thus - can be unavailable, if the journal
        ///       entry has been deleted for any reason
        /// </para>
        /// </summary>
        [JsonProperty("journalEntryId")]
        public string JournalEntryId { get; set; }


        /// <summary>
        /// Project details
        /// </summary>
        [JsonProperty("projectDetails")]
        public ProjectDetailsInfoDto ProjectDetails { get; set; }

        /// <summary>
        /// Context, that initiated this computation task.
        /// This field provides information about `who` has started the computation.<br />
        /// NOTE:
        /// Depends on `soruce` this context can be partually filled. For example, if `soruce` is `timetable` - user infgormation in whole context will be null 
        /// </summary>
        [JsonProperty("initiatorContext")]
        public InitiatorContextDto InitiatorContext { get; set; }

        /// <summary>
        /// The event, that triggered this computetion
        /// </summary>
        [JsonProperty("eventSource")]
        public EventSourceDto EventSource { get; set; }

        /// <summary>
        /// Errors count
        /// </summary>
        [JsonProperty("errorsCount")]
        public int ErrorsCount { get; set; }
        
        /// <summary>
        /// Computation result. 
        /// <para>
        /// NOTE: if computation is failed, the value is 'Failed'
        /// </para>
        /// 
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }
    }

    /// <summary>
    /// Failewd Computations list DTO
    /// </summary>
    public sealed class FailedComputationsListDto
    {
        /// <summary>
        /// List of failed computations
        /// </summary>
        public FailedComputationDto[] Values { get; set; }
    }
}

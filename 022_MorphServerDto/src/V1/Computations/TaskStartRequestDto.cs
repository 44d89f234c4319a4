using Morph.Server.Dto.V1.Tasks.Parameters;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Computations
{
    /// <summary>
    /// Task start request DTO
    /// </summary>
    public class TaskStartRequestDto
    {
        /// <summary>
        /// Task parameters list (specific to the task executed)
        /// </summary>
        public List<SerializedParameterDto> TaskParameters { get; set; } = new List<SerializedParameterDto>();

        /// <summary>
        /// [optional] User-specified causality identity that is passed to the instance started for the process initiated<br />
        /// 
        /// If provided - the value is passed to: <br />
        /// - JournalRecord
        /// - ExecutionContext.CausalityId
        /// - Morph.Extensibility library InstanceInitiatedBy object (if this value allow to define who has inited the instance)<br />
        /// </summary>
        [MaxLength(80)]
        public string CausalityId { get; set; }

        /// <summary>
        /// Task ID to start
        /// </summary>
        public Guid TaskId { get; set; }

        /// <summary>
        /// [optional] - ID of the result stored in T-Mediator context related to upload operation, 
        /// that has been performed before task start<br />
        /// 
        /// If provided the value is passed as "UploadContext" to the task execution
        /// </summary>
        [MaxLength(80)]
        public string UploadContextId { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Webhook endpoint "Bind Task" request DTO<br />
    /// If <see cref="OnPushReceivedAction"/> is one of:
    /// - `ScheduleTask`
    /// - `ScheduleDayFinishingProcess`
    /// 
    /// the following twoid should be provided:
    /// - <see cref="SpaceName"/>
    /// - <see cref="TaskId"/>
    /// </summary>
    public class WebHookEndpointBindTaskRequestDto : IValidatableObject
    {
        /// <summary>
        /// Action to perform when the webhook receives a call for this endpoint
        /// </summary>
        public OnPushReceivedActionEnum OnPushReceivedAction { get; set; }

        /// <summary>
        /// Space name. This is used to calculate the fully qualified tasks path
        /// </summary>
        public string SpaceName { get; set; }

        /// <summary>
        /// Task ID
        /// </summary>
        public string TaskId { get; set; }

        /// <summary>
        /// Task ID (GUID)
        /// </summary>
        /// <returns></returns>
        public System.Guid TaskIdGuid() => System.Guid.Parse(TaskId);

        /// <summary>
        /// Validations
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Only TransferFilesAndPublishEvent may leave the space and task empty. Every other
            // action, including ScheduleTask and ScheduleDayFinishingProcess, needs both. TaskId
            // must also parse as a GUID, so TaskIdGuid can be called safely after validation
            // passes. Before that, Guid.Parse throws on null or badly formatted text. Member names
            // here are camelCase, unlike the nameof-based names used elsewhere.
            if (OnPushReceivedAction != OnPushReceivedActionEnum.TransferFilesAndPublishEvent)
            {
                // space should be filled
                if (string.IsNullOrWhiteSpace(SpaceName))
                    yield return new ValidationResult("SpaceName required", new[] { "spaceName" });


                // task should be filled
                if (string.IsNullOrWhiteSpace(TaskId) || !System.Guid.TryParse(TaskId, out var _))
                    yield return new ValidationResult("TaskId required", new[] { "taskId" });
            }
        }
    }
}

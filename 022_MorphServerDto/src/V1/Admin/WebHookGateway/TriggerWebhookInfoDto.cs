using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using System;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Webhook Trigger Info DTO
    /// </summary>
    public class TriggerWebhookInfoDto
    {
        /// <summary>
        /// Trigger itself
        /// </summary>
        public TriggerBaseDto Trigger { get; set; }

        /// <summary>
        /// Space name
        /// </summary>
        public string? SpaceName { get; set; }

        /// <summary>
        /// Task ID bound to the current endpoint
        /// </summary>
        public Guid? TaskId { get; set; }

        /// <summary>
        /// Task name bound to the current endpoint
        /// </summary>
        public string? TaskName { get; set; }

        /// <summary>
        /// Task notes
        /// </summary>
        public string? TaskNotes { get; set; }

        /// <summary>
        /// Erros related to the current space/task ID
        /// </summary>
        public string[] Errors { get; set; } = Array.Empty<string>();
    }
}

/*
 * Notification payload for one WebTask execution. It carries the client, user, web space and task
 * ids and the task name, the execution state and details, the result, the timestamps and a version
 * number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.WebHook.ApiModels.SignalR
{
    public class WebTaskNotification
    {
        public string ClientId { get; set; }

        public string UserEmail { get; set; }

        public string WebSpaceId { get; set; }

        public string WebTaskId { get; set; }

        public string WebTaskName { get; set; }

        public string WebTaskExecutionId { get; set; }

        public ExecutionState State { get; set; }

        public string StateDetails { get; set; }

        public WebTaskResultDto Result { get; set; }

        public DateTime TimeStampUtc { get; set; }

        /// <summary>
        /// Nullable, unlike CreationDateUtc and TimeStampUtc, so this time can be absent.
        /// </summary>
        public DateTime? StartUtc { get; set; }

        public DateTime CreationDateUtc { get; set; }

        public int Version { get; set; }
    }
}

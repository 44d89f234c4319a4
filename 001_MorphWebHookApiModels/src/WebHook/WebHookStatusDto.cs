/*
 * Status record of a webhook action, with error details and an attempt count. Both timestamps
 * default to the time of creation in UTC, and Attempts defaults to 1.
 */
using System;

namespace Morph.WebHook.ApiModels.WebHook
{
    public class WebHookStatusDto
    {
        public DateTime TimeStampUtc { get; set; } = DateTime.UtcNow;

        public string Action { get; set; }

        public WebHookStatus Status { get; set; }

        public GatewayErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public int Attempts { get; set; } = 1;

        public DateTime LastAttemptTimeStampUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// These are bit tests, so AuthorizationFailed (4097) also counts as an error because it
        /// contains the 4096 bit.
        /// </summary>
        public bool IsError => Status.HasFlag(WebHookStatus.Error);

        public bool IsWarning => Status.HasFlag(WebHookStatus.Warning);

        public bool IsOk => !Status.HasFlag(WebHookStatus.Warning) && !Status.HasFlag(WebHookStatus.Error);
    }
}

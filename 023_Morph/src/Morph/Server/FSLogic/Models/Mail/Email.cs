using System;

namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// A mail the server sends (to the administrators or the task owners): its subject and its HTML body.
    /// The renderers set the body as Body, the worker watchdog as Html: one value under both names.
    /// </summary>
    [Serializable]
    public sealed class Email
    {
        public string Subject { get; set; } = string.Empty;

        public string Body { get; set; } = string.Empty;

        public string Html
        {
            get => Body;
            set => Body = value;
        }
    }
}

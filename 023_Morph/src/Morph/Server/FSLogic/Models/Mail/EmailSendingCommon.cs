using System;

namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// Settings shared by every e-mail provider: the recipients used when a message names none, and
    /// the text put before every subject.
    /// </summary>
    [Serializable]
    public sealed class EmailSendingCommon
    {
        public string[] DefaultRecipients { get; set; } = Array.Empty<string>();

        public string SubjectPrefix { get; set; }
    }
}

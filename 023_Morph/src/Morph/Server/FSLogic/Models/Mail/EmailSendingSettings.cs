using System;


namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// Settings used to send emails.
    /// </summary>
    [Serializable]
    public sealed partial class EmailSendingSettings
    {
        // ReSharper disable InconsistentNaming

        internal EmailProviderConfigBase _activeProviderConfig;
        /// <summary>
        /// Settings shared by every provider, kept apart from the active provider's own
        /// configuration.
        /// </summary>
        internal EmailSendingCommon _common;
        /// <summary>
        /// Readers and writers of the active provider and common settings share this lock object.
        /// </summary>
        internal object _lock;

        // ReSharper restore InconsistentNaming
    }
}

using System;


namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// Type of an email provider configuration.
    /// </summary>
    [Serializable]
    public enum ProviderConfigType
    {
        /// <summary>
        /// None means no provider is configured.
        /// </summary>
        None = 0,
        MSExchange = 1,
        Smtp = 2,
        /// <summary>
        /// Numbers are explicit and may be persisted, so they must never be reused.
        /// </summary>
        ImportedConnector = 3
    }
}

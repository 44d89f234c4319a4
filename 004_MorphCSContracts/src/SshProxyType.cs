using System.ComponentModel;

namespace Morph.CSContracts
{
    /// <summary>
    /// SSH proxy type
    /// </summary>
    public enum SshProxyType
    {
        /// <summary>
        /// None
        /// </summary>
        [Description("None")]
        None,
        /// <summary>
        /// Socks4
        /// </summary>
        [Description("Socks4")]
        Socks4,
        /// <summary>
        /// Socks5
        /// </summary>
        [Description("Socks5")]
        Socks5,
        /// <summary>
        /// Http
        /// </summary>
        [Description("HTTP")]
        Http
    }
}

/*
 * Three enums that describe a web location: whether it comes from a connector or a base URL, how
 * its requests authenticate, and where an API key is placed.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum WebLocationType
    {
        [Description("Connector")]
        DataConnector = 0,
        [Description("Base URL")]
        BaseUrl = 1
    }

    /// <summary>
    /// None has value 0, so it is also what an unset field of this type holds.
    /// </summary>
    public enum WebLocationAuthenticationType
    {
        [Description("None")]
        None = 0,
        [Description("Basic")]
        Basic = 1,
        [Description("Digest")]
        Digest = 2,
        [Description("Windows integrated")]
        WindowsIntegrated = 3,
        [Description("OAuth2")]
        OAuth2 = 4,
        [Description("API key")]
        ApiKey = 5
    }

    public enum WebLocationApiKeyPlacement
    {
        [Description("Request header")]
        Header = 0,
        [Description("URL parameter")]
        Parameter = 1
    }
}

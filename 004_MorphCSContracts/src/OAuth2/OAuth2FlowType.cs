/*
 * Selects the OAuth2 grant: interactive authorization code or client credentials, each with a
 * display label.
 */
using System.ComponentModel;

namespace Morph.CSContracts.OAuth2
{
    public enum OAuth2FlowType
    {
        [Description("Interactive Flow")]
        AuthorizationCode,
        [Description("Client Credentials Flow")]
        ClientCredentials,
    }
}

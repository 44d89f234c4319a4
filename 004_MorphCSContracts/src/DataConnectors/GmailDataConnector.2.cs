/*
 * Builds the list of OAuth 2.0 scopes that a Gmail data connector requests, mapping each enabled
 * scope flag to the matching Gmail API scope. The flags are checked independently, so any
 * combination of them, including none, gives that many scopes in a fixed order.
 */
using Google.Apis.Gmail.v1;


using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.DataConnectors;

/// <summary>
/// Data connector for Gmail, authenticated with OAuth 2.0
/// </summary>
[DisplayName("Gmail")]
[DataConnectorClass(
    "Email"
    , "Email server connector"
    , ""
    , true
)]
[LogicOwner(CodeOwners.JaldaVo)]
[SystemAttribute(KnownSystem.Gmail)]
public partial class GmailDataConnector : EmailDataConnector
    , IOAuth2DataConnector
    , ICanSendEmail
    , ICanFetchEmail
    , ICanModifyEmail
{ 
    /// <summary>
    /// Scopes we request (Email)
    /// </summary>
    public IEnumerable<string> Scopes
    {
        // Evaluated lazily on each enumeration, so flag changes made after the property is read
        // still affect later iterations; all four flags false gives an empty sequence.
        get
        {
            if (ScopeReadonly)
            {
                yield return GmailService.Scope.GmailReadonly;
            }

            if (ScopeAll)
            {
                yield return GmailService.Scope.MailGoogleCom;
            }

            if (ScopeModify)
            {
                yield return GmailService.Scope.GmailModify;
            }

            if (ScopeSendEmail)
            {
                yield return GmailService.Scope.GmailSend;
            }
        }
    }
}

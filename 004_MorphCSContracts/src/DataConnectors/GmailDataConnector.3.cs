/*
 * Exposes, as Gmail's OAuth2 scope list, one Google scope URL for each scope flag that is switched
 * on.
 */
using System.Collections.Generic;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.DataConnectors;

[DataConnectorClass("Email", "Email server connector", "", true)]
[System(new[] { KnownSystem.Gmail })]
[DisplayName("Gmail")]
public partial class GmailDataConnector : EmailDataConnector, IOAuth2DataConnector, ICanSendEmail, ICanFetchEmail,
    ICanModifyEmail
{
    // Flags are read lazily on each enumeration and yielded in fixed order; several can be yielded
    // together, and with no flag set the sequence is empty.
    public IEnumerable<string> Scopes
    {
        get
        {
            if (ScopeReadonly) yield return "https://www.googleapis.com/auth/gmail.readonly";

            if (ScopeAll) yield return "https://mail.google.com/";

            if (ScopeModify) yield return "https://www.googleapis.com/auth/gmail.modify";

            if (ScopeSendEmail) yield return "https://www.googleapis.com/auth/gmail.send";
        }
    }
}

/*
 * Reports the OAuth2 scope URLs for the Gmail connector, one for each scope flag that is switched
 * on.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("Gmail")]
    [DataConnectorClass("Email",
                        "Email server connector",
                        RedistributionIsAllowed = true)]
    public partial class GmailDataConnector : EmailDataConnector, IOAuth2DataConnector
    {
        /// <summary>
        /// Explicit interface implementation, so it is reachable only through IOAuth2DataConnector.
        /// As an iterator it reads the flags when enumerated, not when the property is fetched.
        /// Flags are independent: several scopes can come back in the fixed order read-only, full,
        /// modify, send, and none at all when every flag is off.
        /// </summary>
        IEnumerable<string> IOAuth2DataConnector.AllPossibleScopes
        {
            get
            {
                if (ScopeReadonly)
                {
                    yield return "https://www.googleapis.com/auth/gmail.readonly";
                }

                if (ScopeAll)
                {
                    yield return "https://mail.google.com/";
                }

                if (ScopeModify)
                {
                    yield return "https://www.googleapis.com/auth/gmail.modify";
                }

                if (ScopeSendEmail)
                {
                    yield return "https://www.googleapis.com/auth/gmail.send";
                }

            }
        }

    }
}

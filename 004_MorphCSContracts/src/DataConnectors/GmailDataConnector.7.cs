/*
 * Part of the Gmail connector that turns its scope flags into the OAuth2 scope strings it
 * requests.
 */
using System.Collections.Generic;
using Google.Apis.Auth.OAuth2;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RareLimiting;
using Newtonsoft.Json;

namespace Morph.CSContracts.DataConnectors
{
    [DataConnectorClass("Email", "Email server connector", true)]
    [DisplayName("Gmail (experimental)")]
    public partial class GmailDataConnector : EmailDataConnector, IOAuth2DataConnector, IUpdateableState<OAuth2SessionToken>
    {
        public IEnumerable<string> Scopes
        {
            get
            {
                // Lazy iterator: the flags are read again on each enumeration, at most four
                // strings come out in this fixed order, and none if no flag is set.
                if (ScopeReadonly) yield return bq.vj(1760863478);
                if (ScopeAll) yield return bq.vj(1760865065);
                if (ScopeModify) yield return bq.vj(1760865098);
                if (ScopeSendEmail) yield return bq.vj(1760865151);
            }
        }
    }

}

using System.Collections.Generic;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RareLimiting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// Class for connecting to email using gmail rest api and oauth 2
	/// </summary>
	[DataConnectorClass("Email",
		"Email server connector",
		true)]
	[DisplayName("Gmail (experimental)")]
	public partial class GmailDataConnector : EmailDataConnector, IOAuth2DataConnector, IUpdateableState<OAuth2SessionToken>
	{
		/// <summary>
		/// Returns enumerable of scopes that need to be requested for the connector
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> CalculateScopes()
		{
			// Each enabled flag adds its own scope and the order is fixed; with no flag set,
			// nothing is yielded.
			if(ScopeReadonly)
				yield return GoogleConstants.Scopes.ReadOnly;
			if(ScopeAll)
				yield return GoogleConstants.Scopes.Full;
			if(ScopeModify)
				yield return GoogleConstants.Scopes.Modify;
			// Sending is a separate scope, so it is requested only when this flag is set, whatever
			// other scopes are on.
			if(ScopeSendEmail)
				yield return GoogleConstants.Scopes.SendMessage;
		}
	}
}

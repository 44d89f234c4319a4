/*
 * Turns the connector's boolean scope flags into Gmail OAuth2 scopes: each flag that is set adds
 * one Google scope URL to the sequence returned by Scopes.
 */
using System.Collections.Generic;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RareLimiting;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// Gmail connector
	/// </summary>
	[DisplayName("Gmail")]
	[DataConnectorClass("Email", "Email server connector", "", supportsMergeInsertDelete: true)]
	public partial class GmailDataConnector : EmailDataConnector, IOAuth2DataConnector, IUpdateableState<OAuth2SessionToken>
	{
		/// <summary>
		/// The scopes to be used
		/// </summary>
		public IEnumerable<string> Scopes
		{
			// As an iterator, the flags are read each time the sequence is enumerated, not when
			// the property is fetched; with no flag set the sequence is empty.
			get
			{
				if (this.ScopeReadonly)
				{
					yield return "https://www.googleapis.com/auth/gmail.readonly";
				}
				if (this.ScopeAll)
				{
					yield return "https://mail.google.com/";
				}
				if (this.ScopeModify)
				{
					yield return "https://www.googleapis.com/auth/gmail.modify";
				}
				if (this.ScopeSendEmail)
				{
					yield return "https://www.googleapis.com/auth/gmail.send";
				}
			}
		}
	}
}

/*
 * Yields the OAuth2 scope strings that match the Gmail connector's boolean scope flags.
 */
using System;
using System.Collections.Generic;

using System.Net.Mail;
using Microsoft.FSharp.Core;

using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Auth.OAuth2.Flows;
using Newtonsoft.Json.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Logging;

using OAuth2Token = Morph.CSContracts.OAuth2.OAuth2SessionToken;

namespace Morph.CSContracts.DataConnectors
{
	[DisplayName("Gmail (experimental)")]
	[DataConnectorClass("Email", "Email server connector", true)]
	public partial class GmailDataConnector : EmailDataConnector, IOAuth2DataConnector, Morph.CSContracts.RareLimiting.IUpdateableState<OAuth2Token>
	{
		private IEnumerable<String> OAuth2Scopes
		{
			get
			{
				// Each set flag adds one scope string in this fixed order, and with no flags set
				// the sequence is empty. Being an iterator, it re-reads the flags each time it is
				// enumerated.
				if (ScopeReadonly) yield return bs.vg(-496137851);
				if (ScopeAll) yield return bs.vg(-496138120);
				if (ScopeModify) yield return bs.vg(-496138151);
				if (ScopeSendEmail) yield return bs.vg(-496138230);
			}
		}
	}
}

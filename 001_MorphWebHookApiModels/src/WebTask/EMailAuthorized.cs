/*
 * An email authentication model that reports the EMail type and carries a timeout for the email
 * token.
 */
using Morph.WebHook.ApiModels.Extensions;
using System;

namespace Morph.WebHook.ApiModels.WebTask
{
	public class EMailAuthorized : AuthenticationModel
	{		
		protected override AuthenticationType AuthType()
			 => AuthenticationType.EMail;

		public TimeSpan EmailTokenTimeout { get; set; }
	}
}

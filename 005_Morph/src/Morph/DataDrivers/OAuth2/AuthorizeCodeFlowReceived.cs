/*
 * Event arguments that hand an authorization code flow response to handlers; the response is set
 * once in the constructor and only read afterwards.
 */
using System;
using Morph.DataDrivers.OAuth2.Model;

namespace Morph.DataDrivers.OAuth2
{
	public class AuthorizeCodeFlowReceived : EventArgs
	{
		private readonly AuthorizeCodeFlowResponse _authorizeCodeFlowResponse;

		public AuthorizeCodeFlowReceived(AuthorizeCodeFlowResponse authorizeCodeFlowResponse)
		{
			this._authorizeCodeFlowResponse = authorizeCodeFlowResponse;
		}

		public AuthorizeCodeFlowResponse AuthorizeCodeFlowResponse => this._authorizeCodeFlowResponse;
	}
}

/*
 * Exception carrying an OAuth error code with its message, both fixed at construction.
 */
using System;

namespace Morph.DataDrivers.OAuth2.Exceptions
{
	public class OAuthException : Exception
	{
		private readonly string _code;

		public OAuthException(string code, string message) : base(message)
		{
			this._code = code;
		}

		public string Code => this._code;
	}
}

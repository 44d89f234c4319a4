/*
 * Root of the API client exceptions; carries only a message.
 */
using System;

namespace Morph.DataDrivers.RestApi.Exceptions
{
	public class ApiClientException : Exception
	{
		public ApiClientException(string message) : base(message) { }
	}
}

/*
 * Sealed subtype of ApiClientException; holds nothing beyond the message.
 */
namespace Morph.DataDrivers.RestApi.Exceptions
{
	public sealed class NotFoundApiException : ApiClientException
	{
		public NotFoundApiException(string message) : base(message) { }
	}
}

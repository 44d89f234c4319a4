/*
 * Sealed ApiClientException subtype, so callers can catch it separately.
 */
namespace Morph.DataDrivers.RestApi.Exceptions
{
	public sealed class ForbiddenApiException : ApiClientException
	{
		public ForbiddenApiException(string message) : base(message) { }
	}
}

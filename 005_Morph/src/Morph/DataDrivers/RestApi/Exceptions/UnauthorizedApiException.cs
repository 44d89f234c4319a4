/*
 * Sealed ApiClientException subtype, distinguishable from the base when catching.
 */
namespace Morph.DataDrivers.RestApi.Exceptions
{
	public sealed class UnauthorizedApiException : ApiClientException
	{
		public UnauthorizedApiException(string message) : base(message) { }
	}
}

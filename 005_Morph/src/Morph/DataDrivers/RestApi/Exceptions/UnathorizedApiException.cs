/*
 * Exception type signalling an unauthorized API call; it carries only a message.
 */
namespace Morph.DataDrivers.RestApi.Exceptions
{
    public sealed class UnathorizedApiException : ApiClientException
    {
        public UnathorizedApiException(string message) : base(message)
        {
        }
    }
}

/*
 * Wraps a failed HTTP reply from the server, keeping its status code.
 */
using System.Net;
using System.Net.Http;

namespace Morph.DataDrivers.Tableau.RestApi.Exceptions;

public class TableauServerRequestException : Exception
{
    private readonly HttpStatusCode statusCode;

    public TableauServerRequestException(HttpResponseMessage response)
        : base(GetMessage(response))
    {
        // The base message is built before this check, so a success reply still runs GetMessage
        // and then throws ArgumentException.
        if (response.IsSuccessStatusCode)
        {
            throw new ArgumentException("Value cannot be " + response.StatusCode);
        }

        statusCode = response.StatusCode;
    }

    public HttpStatusCode StatusCode => statusCode;

    public static string GetMessage(HttpResponseMessage response)
    {
        // A 404 with no reason phrase gives "HTTP request has failed with code 404: NotFound".
        var reason = string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase;
        return $"HTTP request has failed with code {(int)response.StatusCode}: {reason}";
    }
}

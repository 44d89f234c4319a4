/*
 * Builds a message for an unsupported method by appending a sentence naming the version it
 * requires.
 */
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Tableau.RestApi.Exceptions;

public class MethodNotSupportedException : Exception
{
    public MethodNotSupportedException(string message, Version requiredApiVersion)
        : base($"{message.RemoveIfEndsWith(".")}. {ApiVer(requiredApiVersion)}")
    {
    }

    private static string ApiVer(Version r)
    {
        var v = RestApiHelpers.MapToRestApiVersion(r);
        // When MapToRestApiVersion gives null, the message names the product version instead;
        // either way only Major.Minor is printed.
        return v != null
            ? $"Requires Tableau Server REST API version {v.Major}.{v.Minor} or older"
            : $"Requires Tableau Server {r.Major}.{r.Minor} or older";
    }
}

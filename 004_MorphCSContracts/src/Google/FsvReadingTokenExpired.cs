/*
 * Wraps an OAuth token failure in an exception that adds the server's error description and retry
 * advice, and keeps the original as the inner exception.
 */
using Google.Apis.Auth.OAuth2.Responses;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Google;

internal sealed class FsvReadingTokenExpired : Exception
{
    public FsvReadingTokenExpired(TokenResponseException ex)
        : base("Need a new token.\n" + ex.Error.ErrorDescription.AppendIfNotEndsWith(".", false) + "\nMaybe token file was deleted. Try again.\nIf still issue - report it please", ex) { }
}

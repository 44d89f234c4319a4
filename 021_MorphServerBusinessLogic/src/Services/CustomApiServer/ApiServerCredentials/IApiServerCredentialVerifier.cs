/*
 * Declares a check of a raw secret against a credentials collection, optionally narrowed by key
 * name.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;

public interface IApiServerCredentialVerifier
{
    /// <summary>
    /// The method follows the Try pattern, and keyName is an F# option.
    /// </summary>
    bool TryVerifyRawValue(ApiServerCredentialsCollection credentialsCollection, string rawSecret, FSharpOption<string> keyName, out ApiServerCredential apiServerCredential);
}

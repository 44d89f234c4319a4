/*
 * Checks an incoming API secret by hashing it with SHA-256 and looking the hash up in a
 * credentials collection. It can also require the matched credential's name to equal a given key
 * name.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;

public class ApiServerCredentialVerifier : IApiServerCredentialVerifier
{
    /// <summary>
    /// Only the hash is compared, never the raw text. Returns false with a null credential when no
    /// hash matches, or when a key name is given and differs from the match's name ignoring case. A
    /// null secret throws.
    /// </summary>
    public bool TryVerifyRawValue(ApiServerCredentialsCollection credentialsCollection, string rawSecret, FSharpOption<string> keyName, out ApiServerCredential? apiServerCredential)
    {
        if (rawSecret == null) throw new ArgumentNullException(nameof(rawSecret));
        
        apiServerCredential = null;
        var inputHash = CalculateSecretHash(rawSecret);
        if (!credentialsCollection.TryGetByHash(inputHash, out var matchedByHash)) return false;
        if (OptionExt.IsSome(keyName) && !string.Equals(matchedByHash.Name, keyName.Value, StringComparison.InvariantCultureIgnoreCase)) return false;
        apiServerCredential = matchedByHash;
        return true;
    }

    /// <summary>
    /// Hashes the input's UTF-8 bytes and returns both forms: the 32-byte digest as Base64 text of
    /// 44 characters, and the raw bytes.
    /// </summary>
    public ApiCredentialHash CalculateSecretHash(string input)
    {
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
        return new ApiCredentialHash(Convert.ToBase64String(hash), hash);
    }
}

/*
 * S256 PKCE variant holding a random hex verifier and its hashed challenge, both fixed at
 * construction.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Morph.Server.BusinessLogic.Helper;

namespace Morph.Server.BusinessLogic.Services.Auth.PKCE;

public class S256CodeChallenge : PkceCodeChallenge {
    public const string Name = "S256";

    public S256CodeChallenge() {
        // Property initializers run before this body, so Verifier is already set when it is hashed
        // here.
        Challenge = ComputeChallenge(Verifier);
    }

    public override string Method => Name;
    public override string Challenge { get; }
    public override string Verifier { get; } = CryptoHelper.GenerateRandomHexString(64);
    
    private static string ComputeChallenge(string verifier) {
        var data = Encoding.UTF8.GetBytes(verifier);
        using var sha = SHA256.Create();
        // The 32-byte hash gives 44 base64 characters ending in one '='; trimming it and swapping
        // '+' and '/' yields 43 base64url characters.
        return Convert.ToBase64String(sha.ComputeHash(data)).TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }
}

/*
 * PKCE challenge base type with a factory that maps a method name to a concrete variant.
 */
using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Auth.PKCE;

public abstract class PkceCodeChallenge : IPkceCodeChallenge {

    public abstract string Method { get; }
    public abstract string Challenge { get; }
    public abstract string Verifier { get; }

    /// <summary>
    /// The match is exact and case-sensitive, so "s256" throws, and null returns the shared no-op
    /// instance rather than a new object.
    /// </summary>
    public static PkceCodeChallenge Create(string method) => method switch {
        S256CodeChallenge.Name => new S256CodeChallenge(),
        PlainCodeChallenge.Name => new PlainCodeChallenge(),
        null => NoopCodeChallenge.Instance,
        _ => throw new ArgumentOutOfRangeException(nameof(method), method, null)
    };
}

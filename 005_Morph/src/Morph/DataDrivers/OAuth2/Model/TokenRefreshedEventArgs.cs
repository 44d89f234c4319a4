/*
 * Immutable event payload holding an access token and a refresh token, both set in the constructor
 * and exposed read-only.
 */
using System;

namespace Morph.DataDrivers.OAuth2.Model;

public class TokenRefreshedEventArgs : EventArgs
{
    private readonly string accessToken;
    private readonly string refreshToken;

    public TokenRefreshedEventArgs(string accessToken, string refreshToken)
    {
        this.accessToken = accessToken;
        this.refreshToken = refreshToken;
    }

    public string AccessToken
    {
        get { return this.accessToken; }
    }

    public string RefreshToken
    {
        get { return this.refreshToken; }
    }
}

/*
 * Event payload carrying the OAuth2SessionToken from a completed authentication; the token is set
 * once in the constructor and exposed read-only.
 */
using System;
using Morph.CSContracts.OAuth2;

namespace Morph.DataDrivers.OAuth2.Model;

public class OAuth2AuthenticatedEventArgs : EventArgs
{
    private Morph.CSContracts.OAuth2.OAuth2SessionToken oauth2SessionToken;

    public OAuth2AuthenticatedEventArgs(Morph.CSContracts.OAuth2.OAuth2SessionToken oAuth2Session)
    {
        this.setOAuth2Session(oAuth2Session);
    }

    public Morph.CSContracts.OAuth2.OAuth2SessionToken OAuth2Session
    {
        get { return this.oauth2SessionToken; }
    }
    
    /// <summary>
    /// Its only caller is the constructor, so the token cannot change after construction.
    /// </summary>
    private void setOAuth2Session(Morph.CSContracts.OAuth2.OAuth2SessionToken oauth2Session)
    {
        this.oauth2SessionToken = oauth2Session;
    }
}

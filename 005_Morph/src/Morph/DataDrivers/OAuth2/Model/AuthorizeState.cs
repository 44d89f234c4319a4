/*
 * Mutable holder for one authorization attempt: start URL, nonce, state and PKCE choice, plus a
 * redirect target that only this assembly can change.
 */
using Morph.CSContracts.OAuth2;

namespace Morph.DataDrivers.OAuth2.Model;

public class AuthorizeState
{
    private string startUrl;

    private string nonce;

    private string state;

    /// <summary>
    /// Defaults to PKCE.Disabled, so it is non-null unless a caller assigns null.
    /// </summary>
    private PKCE pkce = new PKCE.Disabled();

    private Morph.CSContracts.OAuth2.RedirectTo _redirectTo = new Morph.CSContracts.OAuth2.RedirectTo.None();

    public AuthorizeState()
    {
    }

    public string StartUrl
    {
        get { return this.startUrl; }
        set { this.startUrl = value; }
    }

    public string Nonce
    {
        get { return this.nonce; }
        set { this.nonce = value; }
    }

    public string State
    {
        get { return this.state; }
        set { this.state = value; }
    }

    public PKCE PKCE
    {
        get { return this.pkce; }
        set { this.pkce = value; }
    }

    public Morph.CSContracts.OAuth2.RedirectTo RedirectTo
    {
        get { return this._redirectTo; }
    }

    /// <summary>
    /// An internal setter keeps RedirectTo read-only to outside code while the library can still
    /// replace it.
    /// </summary>
    internal void SetRedirectTo(Morph.CSContracts.OAuth2.RedirectTo redirectTo)
    {
        this._redirectTo = redirectTo;
    }
}

/*
 * Opaque handle wrapping an AuthorizeState; only this assembly can create one or read the state
 * back.
 */
namespace Morph.DataDrivers.OAuth2.Model;

public class OAuth2AuthenticateSession
{
    private readonly AuthorizeState authorizeState;

    internal OAuth2AuthenticateSession(AuthorizeState authorizeState)
    {
        this.authorizeState = authorizeState;
    }

    internal AuthorizeState GetAuthorizeState()
    {
        return this.authorizeState;
    }
}

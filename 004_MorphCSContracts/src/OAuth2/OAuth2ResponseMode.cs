/*
 * Selects how the OAuth2 authorization response is returned, as with OAuth2's response_mode.
 */
namespace Morph.CSContracts.OAuth2
{
    public enum OAuth2ResponseMode
    {
        FormPost = 0,
        Query,
        Fragment,
        None
    }
}

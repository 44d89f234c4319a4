/*
 * Selects the OAuth2 response type: code, code with ID token, or token.
 */
namespace Morph.CSContracts.OAuth2
{
    public enum OAuth2ResponseType
    {
        Code = 0,
        CodeIdToken,
        Token,
    }
}

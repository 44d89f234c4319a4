/*
 * Lists legacy server authentication modes: none, anonymous or seamless, and per-space password.
 */
namespace Morph.CSContracts.ServerLink
{
    public enum LegacyAuthMode
    {
        None = 0,
        AnonymousOrSeamless,
        PerSpacePassword
    }
}

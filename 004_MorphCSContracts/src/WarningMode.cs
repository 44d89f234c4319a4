/*
 * How warnings are handled: shown, suppressed, or turned into a failure.
 */
namespace Morph.CSContracts
{
    public enum WarningMode
    {
        Show = 0,
        Suppress = 1,
        Fail = 2
    }
}

/*
 * How a verified date is given: as a number or as formatted text.
 */
namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationDateKind
    {
        Number = 0,
        FormattedText = 1
    }
}

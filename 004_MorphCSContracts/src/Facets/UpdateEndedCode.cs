/*
 * Reports how an update ended: normally, by cancellation or by an exception.
 */
namespace Morph.CSContracts.Facets
{
    public enum UpdateEndedCode
    {
        Ok,
        Canceled,
        FailedDueToException,
    }
}

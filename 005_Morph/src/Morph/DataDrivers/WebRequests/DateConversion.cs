/*
 * Two date handling options for web requests: Bypass (0) and ISODateTime (1).
 */
namespace Morph.DataDrivers.WebRequests
{
    public enum DateConversion
    {
        Bypass,
        ISODateTime
    }
}

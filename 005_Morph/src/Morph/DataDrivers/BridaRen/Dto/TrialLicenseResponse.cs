/*
 * Carries the request id returned for a trial license request.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class TrialLicenseResponse
    {
        public string RequestId { get; set; }
    }
}

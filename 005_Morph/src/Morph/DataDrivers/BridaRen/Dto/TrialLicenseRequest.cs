/*
 * Holds the email and license signature for a trial request, both empty by default.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class TrialLicenseRequest
    {
        public string Email { get; set; } = string.Empty;
        public string LicenseSignature { get; set; } = string.Empty;
    }
}

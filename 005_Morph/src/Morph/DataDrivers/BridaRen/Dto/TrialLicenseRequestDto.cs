/*
 * Carries email, first and last name, and license signature. Each starts as an empty string rather
 * than null.
 */
namespace Morph.DataDrivers.BridaRen.Dto;

public sealed class TrialLicenseRequestDto
{
    public string Email { get; set; } = string.Empty;

    public string FirstName { get; set; } = string.Empty;

    public string LastName { get; set; } = string.Empty;
    
    public string LicenseSignature { get; set; } = string.Empty;
}

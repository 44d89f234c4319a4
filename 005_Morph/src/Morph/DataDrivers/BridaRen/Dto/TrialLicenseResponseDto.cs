/*
 * Holds one request identifier string, which stays null until set.
 */
namespace Morph.DataDrivers.BridaRen.Dto;

public sealed class TrialLicenseResponseDto
{
    public string RequestId { get; set; }
}

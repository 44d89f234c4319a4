/*
 * String constants for the three license key types: Free, Plus and Professional.
 */
namespace Morph.DataDrivers.BridaRen.Dto;

public static class LicenseKeyTypeDto
{
    public const string Free = "Free";

    public const string Plus = "Plus";

    public const string Professional = "Professional";
}

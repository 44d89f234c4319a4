/*
 * Holds the string constant naming the license content result type.
 */
namespace Morph.DataDrivers.BridaRen.Dto;

public static class ContentResultType
{
    public const string LicenseContent = "LicenseContent";
}

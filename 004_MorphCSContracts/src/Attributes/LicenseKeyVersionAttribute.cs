/*
 * Separate VersionAttribute subtype with the same assembly-only usage and version string.
 */
namespace Morph.CSContracts.Attributes;

public class LicenseKeyVersionAttribute : VersionAttribute
{
    public LicenseKeyVersionAttribute(string version) : base(version)
    {
    }
}

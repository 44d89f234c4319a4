/*
 * VersionAttribute subtype; adds nothing beyond a distinct type for lookup by type.
 */
namespace Morph.CSContracts.Attributes;

public class ProjectVersionAttribute : VersionAttribute
{
    public ProjectVersionAttribute(string version) : base(version)
    {
    }
}

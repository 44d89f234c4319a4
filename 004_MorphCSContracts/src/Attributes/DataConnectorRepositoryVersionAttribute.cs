/*
 * VersionAttribute subtype; it inherits the assembly-only usage and the version string.
 */
namespace Morph.CSContracts.Attributes;

public class DataConnectorRepositoryVersionAttribute : VersionAttribute
{
    public DataConnectorRepositoryVersionAttribute(string version) : base(version)
    {
    }
}

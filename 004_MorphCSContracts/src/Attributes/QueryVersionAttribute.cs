/*
 * Another VersionAttribute subtype, distinguishable from the others only by its type.
 */
namespace Morph.CSContracts.Attributes;

public class QueryVersionAttribute : VersionAttribute
{
    public QueryVersionAttribute(string version) : base(version)
    {
    }
}

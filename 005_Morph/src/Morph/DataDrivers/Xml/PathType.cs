/*
 * Kinds of column path that ColumnPathsRegistry stores against each path.
 */
namespace Morph.DataDrivers.Xml
{
    public enum PathType
    {
        Single,
        Repeating,
        Attribute,
        Unknown
    }
}

/*
 * Describes a SQL dialect type for display: its name, CLR type, full name and class name.
 */
namespace Morph.CSContracts.DataConnectors.SqlDialectsType
{
    public interface ISqlDialectType
    {
        string DisplayName { get; }

        Type Type { get; }

        string FullName { get; }

        string ClassName { get; }

        string ToString();
    }
}

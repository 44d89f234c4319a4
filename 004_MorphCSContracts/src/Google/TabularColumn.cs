/*
 * Init-only description of one table column: its zero-based position, its optional system and user
 * names, its type text and its expression, all set by the constructor.
 */
namespace Morph.CSContracts.Google;

internal sealed class TabularColumn
{
    public TabularColumn(int zeroBasedIndex, string? systemName, string? userName, string type, string expression)
    {
        ZeroBasedIndex = zeroBasedIndex;
        SystemName = systemName;
        UserName = userName;
        Type = type;
        Expression = expression;
    }

    public int ZeroBasedIndex { get; init; }
    public string? SystemName { get; init; }
    public string? UserName { get; init; }
    public string Type { get; init; }
    public string Expression { get; init; }
}

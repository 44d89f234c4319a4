/*
 * Caches query builder item collections keyed by a FieldDefinition built from four arguments. A
 * lookup hits only when the new key equals a stored one under FieldDefinition's Equals and
 * GetHashCode.
 */
using System.Collections.Generic;

/// <summary>
/// Caches query builder items by their field definition.
/// </summary>
internal sealed class ResultCache
{
    private Dictionary<FieldDefinition, QueryBuilderItemCollection> cache = new Dictionary<FieldDefinition, QueryBuilderItemCollection>();

    public ResultCache()
    {
    }

    public QueryBuilderItemCollection Find(string name, bool flag, string first, string second)
    {
        FieldDefinition key = new FieldDefinition(name, flag, first, second);
        if (!this.cache.ContainsKey(key))
        {
            // A miss returns null, so a stored null value looks the same as a miss.
            return null;
        }
        return this.cache[key];
    }

    public void Store(string name, bool flag, string first, string second, QueryBuilderItemCollection items)
    {
        FieldDefinition key = new FieldDefinition(name, flag, first, second);
        // Storing under an equal key replaces the earlier collection.
        this.cache[key] = items;
    }
}

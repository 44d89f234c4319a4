/*
 * Decides per item type and name whether a block should be parsed. A type absent from the map is
 * always parsed, and a type present in the map is parsed only for the names listed.
 */
using Morph.DataDrivers.Hibc.Items;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01;

public class ParseQuery
{
    private readonly IDictionary<string, HashSet<string>> namesByTypes;

    public ParseQuery(IDictionary<string, HashSet<string>> namesByTypes)
    {
        this.namesByTypes = namesByTypes;
    }

    public bool ShouldParse(string type, string name)
    {
        // Example: after ForColumns(["a"]), a CompressedFieldItem named "b" is skipped, while any
        // other type passes for any name.
        return !namesByTypes.TryGetValue(type, out var names) || names.Contains(name);
    }

    public static ParseQuery ForColumns(string[] columnNames)
    {
        if (columnNames == null || columnNames.Length == 0)
            return Empty;

        var set = new HashSet<string>(columnNames);

        // Both field item types point at the same set instance.
        return new ParseQuery(new[]
            {
                CompressedFieldItem.ItemType,
                EncryptedFieldItem.ItemType
            }
            .ToDictionary(k => k, _ => set));
    }

    private static readonly ParseQuery _empty = new ParseQuery(new Dictionary<string, HashSet<string>>());

    public static ParseQuery Empty => _empty;
}

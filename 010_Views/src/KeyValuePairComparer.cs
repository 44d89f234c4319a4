using System.Collections.Generic;
using KeyValuePair = Morph.CSContracts.KeyValuePair;

/// <summary>
/// Compares key/value entries by their key and value, as KeyValuePair.Equals does (the SSL settings compare their
/// fingerprint lists with it, entry by entry).
/// </summary>
internal sealed class KeyValuePairComparer : IEqualityComparer<KeyValuePair>
{
    public bool Equals(KeyValuePair x, KeyValuePair y)
    {
        if (ReferenceEquals(x, y))
            return true;
        return x is not null && x.Equals(y);
    }

    public int GetHashCode(KeyValuePair obj) => obj?.GetHashCode() ?? 0;
}

using System.Collections.Generic;
using Morph.CSContracts;

/// <summary>
/// The many-names form of StringCollection.AddIfNotExists that the Salesforce field pages call
/// with the field names picked in one go.
/// </summary>
internal static class StringCollectionExtensions
{
    /// <summary>
    /// Adds each name that the list does not hold yet, in the given order; a name given twice
    /// is added once. A null list adds nothing.
    /// </summary>
    public static void AddIfNotExists(this StringCollection collection, IEnumerable<string> items)
    {
        if (items == null)
        {
            return;
        }

        foreach (var item in items)
        {
            collection.AddIfNotExists(item);
        }
    }
}

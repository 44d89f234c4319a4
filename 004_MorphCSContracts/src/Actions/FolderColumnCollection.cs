/*
 * A collection of folder column values whose Clone builds a new collection holding the same
 * values.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class FolderColumnCollection : EnumCollection<FolderColumn>
    {
        public FolderColumnCollection() { }

        public FolderColumnCollection(IEnumerable<FolderColumn> items)
        {
            AddRange(items);
        }

        public FolderColumnCollection Clone()
        {
            // Passing this to the constructor runs AddRange over the current items into a new
            // instance.
            return new FolderColumnCollection(this);
        }
    }
}

/*
 * Holds FileColumn values; Clone returns a new collection filled with the current items through
 * the enumerable constructor.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class FileColumnCollection : EnumCollection<FileColumn>
    {
        public FileColumnCollection() : base() { }

        public FileColumnCollection(IEnumerable<FileColumn> items)
        {
            AddRange(items);
        }


        public FileColumnCollection Clone()
        {
            return new FileColumnCollection(this);
        }
    }
}

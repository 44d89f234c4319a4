/*
 * Holds a file path and its list of items; a null list is replaced by an empty one, so Items is
 * never null after construction.
 */
using System.Collections.Generic;

namespace Morph.DataDrivers.Hibc
{
    public partial class File
    {
        private readonly List<ItemBase> items;

        private readonly string filePath;

        public File(string filePath, List<ItemBase> items)
        {
            this.filePath = filePath;
            this.items = items ?? new List<ItemBase>();
        }

        public List<ItemBase> Items => this.items;

        public string FilePath => this.filePath;
    }
}

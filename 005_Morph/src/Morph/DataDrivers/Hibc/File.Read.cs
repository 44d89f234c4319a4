using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// A dataset file as it was read: its items, and the item types no reader knew.
    /// </summary>
    public partial class File
    {
        private readonly string[] unrecognizedItemTypes = Array.Empty<string>();

        public File(string filePath, List<ItemBase> items, string[] unrecognizedItemTypes)
            : this(filePath, items)
        {
            this.unrecognizedItemTypes = unrecognizedItemTypes ?? Array.Empty<string>();
        }

        public string[] UnrecognizedItemTypes => this.unrecognizedItemTypes;

        /// <summary>
        /// The columns the items stand for, in the order of the items.
        /// </summary>
        public Field[] ToDataFields()
        {
            return this.items.SelectMany(item => item.ToFields()).ToArray();
        }
    }
}

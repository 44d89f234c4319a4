using System;
using Morph.CSContracts.Catalog;

namespace Views
{
    /// <summary>
    /// One folder row of the catalog browser's folder list (CatalogDirectoryView): the catalog
    /// folder it opens, shown by its name.
    /// </summary>
    internal sealed class CatalogDirectoryItem
    {
        private readonly CatalogDirectory directory;

        public CatalogDirectoryItem(CatalogDirectory directory)
        {
            this.directory = directory;
        }

        public string Name => directory.Name;

        public CatalogDirectory GetDirectory()
        {
            return directory;
        }

        /// <summary>
        /// The folder that holds this one (null at the top of the catalog).
        /// </summary>
        public Guid? GetParentId()
        {
            return directory.ParentId;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

/*
 * Wraps a catalog item or catalog directory as a list row, copying its name, description and icon
 * for display and keeping the source object in Asset.
 */
using System.Windows.Media;
using Morph.CSContracts.Catalog;

namespace Morph.AddData
{
    #region AssetListItem

    internal class AssetListItem
    {
        #region Properties

        public ImageSource Image { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool IsDirectory { get; set; } = false;

        public CatalogItemBase Asset { get; set; }

        #endregion

        #region Constructors

        public AssetListItem(CatalogItem asset)
        {
            Asset = asset;
            Name = asset.Name;
            Description = asset.Description;
            // When the icon lookup finds nothing, the null-conditional leaves Image null rather
            // than throwing.
            Image = IconLibrary.FindIcon(asset.IconName)?.Image;
        }

        /// <summary>
        /// Directories get the default image and keep an empty Description, and IsDirectory lets
        /// callers tell the two row kinds apart.
        /// </summary>
        public AssetListItem(CatalogDirectory directory)
        {
            Asset = directory;
            Name = directory.Name;
            Image = IconLibrary.GetDefaultImage();
            IsDirectory = true;
        }

        #endregion
    }

    #endregion
}

using System;
using System.Linq;

namespace Morph
{
    /// <summary>
    /// The projects the user marked as favourites: a list of project file paths kept in the configuration
    /// (DesktopConfiguration.FavoriteProjects) like the recent projects, with no cap on its length; paths that no
    /// longer exist are dropped when the list is read.
    /// </summary>
    internal sealed class FavoriteProjectsManager : RecentItemsManager
    {
        public FavoriteProjectsManager(object configurationObject, string propertyName)
            : base(configurationObject, propertyName, null, int.MaxValue)
        {
        }

        /// <summary>
        /// Paths are matched without regard to case, as the list itself matches them.
        /// </summary>
        public bool IsFavorite(string path)
        {
            return !string.IsNullOrEmpty(path) && RecentItems.Any(item => string.Equals(item, path, StringComparison.OrdinalIgnoreCase));
        }

        protected override bool ValidateItem(string item)
        {
            return PathRecentItems.IsValidPath(item);
        }
    }
}

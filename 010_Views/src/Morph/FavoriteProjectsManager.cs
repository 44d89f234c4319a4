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

        /// <summary>The favourite project paths, as the favourites list loads them.</summary>
        public System.Collections.Generic.List<string> GetList() => RecentItems;

        public bool IsFavoriteProject(string path) => IsFavorite(path);

        public void RemoveFromFavorites(string path) => Remove(path);

        /// <summary>IsFavorite under the name the recent projects list calls.</summary>
        public bool Contains(string path) => IsFavorite(path);

        /// <summary>The ItemsChanged subscription in the form the home screen lists use.</summary>
        public void AddItemsChanged(EventHandler handler) => ItemsChanged += handler;

        public void RemoveItemsChanged(EventHandler handler) => ItemsChanged -= handler;

        protected override bool ValidateItem(string item)
        {
            return PathRecentItems.IsValidPath(item);
        }
    }
}

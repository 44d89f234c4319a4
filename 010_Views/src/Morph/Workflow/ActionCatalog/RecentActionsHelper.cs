using Morph.CSContracts.Localization;
using System.Collections.Generic;

namespace Morph.Workflow.ActionCatalog
{
    /// <summary>
    /// Remembers, per category name, the last recent-action tag for the lifetime of the process.
    /// </summary>
    internal static class RecentActionsHelper
    {
        public static string SelectedCategoryName { get; set; } = Localizer.Localize("All Actions");

        private static readonly Dictionary<string, string> _items = [];
        /// <summary>
        /// Adds a new category or overwrites the tag stored for an existing one.
        /// </summary>
        public static void SetRecentActionTag(string category, string tag)
        {
            if (_items.ContainsKey(category))
            {
                _items[category] = tag;
            }
            else
            {
                _items.Add(category, tag);
            }
        }
        public static string GetRecentActionTag(string category)
        {
            if (!_items.TryGetValue(category, out var recentTag))
            {
                // An unknown category falls back to the localized "All Actions" label, the same
                // value SelectedCategoryName starts with.
                recentTag = Localizer.Localize("All Actions");
            }
            return recentTag;
        }
    }
}

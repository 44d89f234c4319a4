using System.Collections.Generic;

namespace Morph.DataDrivers.SharePoint.SharePointHelpers
{
    /// <summary>
    /// Provides mappings between numeric SharePoint list template base identifiers and their corresponding string
    /// representations.
    /// </summary>
    /// <remarks>Use this static class to retrieve a stable string identifier for a SharePoint list template.</remarks>
    public static class SharePointListTemplates
    {
        /// <summary>
        /// Template ids with no entry, such as 112, fall through to the generic text below.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, string> ListBaseTemplateMap = new Dictionary<int, string>
        {
            [100] = "genericList",
            [101] = "documentLibrary",
            [102] = "survey",
            [103] = "links",
            [104] = "announcements",
            [105] = "contacts",
            [106] = "events",
            [107] = "tasks",
            [108] = "discussionBoard",
            [109] = "pictureLibrary",
            [110] = "dataSources",
            [111] = "webTemplateCatalog",
            [113] = "webPartCatalog",
            [115] = "xmlForm",
            [118] = "workflowProcess",
            [119] = "webPageLibrary",
            [120] = "customGrid",
            [130] = "dataConnectionLibrary",
            [850] = "projectTasks",
            [851] = "issueTracking"
        };

        /// <summary>
        /// Gets the library type associated with the specified base template ID.
        /// </summary>
        /// <param name="baseTemplate">The integer ID of the base template for which to retrieve the library type.</param>
        /// <returns>A string representing the library type for the specified base template ID, or a text containing
        /// the ID when the template is not known.</returns>
        public static string GetLibraryType(int baseTemplate)
        {
            // Unknown ids never throw; they yield a text that embeds the number, so new template
            // ids still produce a readable type.
            if (!ListBaseTemplateMap.TryGetValue(baseTemplate, out var type))
                return $"{StringResolver.Lookup(-1523455813)}{baseTemplate}{StringResolver.Lookup(-1523337911)}";

            return type;
        }
    }
}

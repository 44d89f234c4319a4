/*
 * Links one space name to the other entries that share its base URL or base folder. The
 * constructor requires the name and replaces null arrays with empty ones.
 */
using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    [Serializable]
    public class ApiServerEnvironmentCrossLinks
    {
        internal string[] sameBaseUrl;
        internal string[] sameBaseFolder;
        internal string spaceName;

        /// <summary>
        /// The arguments take the folder list before the URL list, the reverse of the field order;
        /// both are string arrays, so a swap compiles silently.
        /// </summary>
        public ApiServerEnvironmentCrossLinks(string spaceName, string[] sameBaseFolder, string[] sameBaseUrl)
        {
            // A null space name throws ArgumentNullException, and Empty(null) does the same.
            this.spaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            this.sameBaseFolder = sameBaseFolder ?? Array.Empty<string>();
            this.sameBaseUrl = sameBaseUrl ?? Array.Empty<string>();
        }

        /// <summary>
        /// No other space shares the base URL or the base folder.
        /// </summary>
        public static ApiServerEnvironmentCrossLinks Empty(string spaceName) =>
            new ApiServerEnvironmentCrossLinks(spaceName, Array.Empty<string>(), Array.Empty<string>());

        public string SpaceName => this.spaceName;

        public string[] SameBaseUrl => this.sameBaseUrl;

        public string[] SameBaseFolder => this.sameBaseFolder;
    }
}

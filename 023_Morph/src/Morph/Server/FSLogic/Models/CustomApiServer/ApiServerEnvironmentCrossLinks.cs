using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    [Serializable]
    public class ApiServerEnvironmentCrossLinks
    {
        /// <summary>
        /// Other entries that share the base URL or base folder within spaceName.
        /// </summary>
        internal string[] sameBaseUrl;
        internal string[] sameBaseFolder;
        internal string spaceName;
    }
}

using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Represents a configuration environment of the API server
    /// </summary>
    [Serializable]
    public partial class ApiServerEnvironment
    {
        internal ApiServerEnvironmentSettings settings;
        /// <summary>
        /// The endpoints' location path, kept alongside the environment settings.
        /// </summary>
        internal EndpointsLocationPath endpointsLocationPath;
    }
}

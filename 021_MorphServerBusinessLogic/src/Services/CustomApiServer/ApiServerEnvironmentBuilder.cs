/*
 * Wraps environment settings in an ApiServerEnvironment whose endpoints location is the
 * ".endpoints" folder under the environment's base path; the space argument is only checked for
 * null.
 */
using System;
using System.IO.Abstractions;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <inheritdoc cref="IApiServerEnvironmentBuilder"/>
    public class ApiServerEnvironmentBuilder : IApiServerEnvironmentBuilder
    {
        private readonly IFileSystem _fileSystem;

        /// <inheritdoc />
        public ApiServerEnvironmentBuilder(
            IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <inheritdoc />
        public ApiServerEnvironment BuildFor(IServerSpace space, ApiServerEnvironmentSettings apiServerEnvironmentSettings)
        {
            if (space == null)
            {
                throw new ArgumentNullException(nameof(space));
            }

            if (apiServerEnvironmentSettings == null)
            {
                throw new ArgumentNullException(nameof(apiServerEnvironmentSettings));
            }

            // The path is joined with the injected file system's rules. A base of "envs/main"
            // becomes "envs/main/.endpoints" with forward slashes, and "C:\envs\main" becomes
            // "C:\envs\main\.endpoints" on Windows. No folder is created or checked here.
            var endpointsConfigurationsRootPath = _fileSystem.Path.Combine(apiServerEnvironmentSettings.EnvironmentBasePath, ".endpoints");
            return new ApiServerEnvironment(
                apiServerEnvironmentSettings,
                EndpointsLocationPath.NewEndpointsLocationPath(endpointsConfigurationsRootPath));
        }
    }
}

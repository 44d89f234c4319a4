/*
 * Supplies the OData-specific hooks for reading endpoint configuration files with the
 * ".odata-endpoint" extension. A missing directory is not created and yields an empty array. A
 * fatal read error is logged and also yields an empty array rather than an exception. Files that
 * fail individually are logged and left out. Configurations whose endpoint id is reported as
 * duplicated are logged as warnings and dropped.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Reads and deserializes XML configurations for OData endpoints, handling errors and parsing failures gracefully.
    /// </summary>
    public class ODataEndpointsConfigurationsReader : EndpointConfigurationsReaderBase<ODataEndpointConfiguration, ODataEndpointConfiguration[]>, IODataEndpointsConfigurationsReader
    {
        /// <summary>
        /// Receives the error and warning messages produced while building results.
        /// </summary>
        private IEventBusPipe<ODataEndpointsConfigurationsReader> _eventBusPipe;

        public ODataEndpointsConfigurationsReader(IComputingAgentResolvingService agentResolvingService,
            IEventBusPipe<ODataEndpointsConfigurationsReader> eventBusPipe)
            : base(agentResolvingService)
        {
            _eventBusPipe = eventBusPipe;
        }

        protected override string FileExtension => ".odata-endpoint";

        protected override ODataEndpointConfiguration ParseConfiguration(System.Xml.Linq.XDocument xdoc, string endpointName)
        {
            return ODataEndpointConfiguration.FromDocument(xdoc, endpointName);
        }

        protected override bool ShouldCreateDirectoryIfNotExists => false;

        protected override ODataEndpointConfiguration[] OnDirectoryNotFound()
        {
            return Array.Empty<ODataEndpointConfiguration>();
        }

        protected override ODataEndpointConfiguration[] BuildFatalErrorResult(
            Exception fatalError, string locationPath, string spaceName)
        {
            // Returning empty instead of throwing means the space appears to have no OData
            // endpoints until the read succeeds.
            _eventBusPipe.LogError($"Unable to read OData endpoint configurations from '{locationPath}' for space '{spaceName}': {fatalError.Message}");
            return Array.Empty<ODataEndpointConfiguration>();
        }

        protected override ODataEndpointConfiguration[] BuildResult(
            IReadOnlyList<(string path, ODataEndpointConfiguration configuration)> successes,
            IReadOnlyList<(string path, Exception ex)> errors)
        {
            foreach(var err in errors)
                _eventBusPipe.LogError($"Failed to read OData endpoint configuration from '{err.path}': {err.ex.Message}");

            // Every configuration whose id is in this set is dropped, not just the later copies.
            // For example, two files sharing one id both disappear, and each gets its own warning.
            var duplicateIds = FindDuplicateIds(successes.Select(x => x.configuration.Definition.EndpointId));

            foreach(var (path, config) in successes)
                if(duplicateIds.Contains(config.Definition.EndpointId))
                    _eventBusPipe.LogWarn($"Duplicate OData endpoint id '{config.Definition.EndpointId.AsString()}' in '{path}'; endpoint skipped.");

            return successes
                .Where(x => !duplicateIds.Contains(x.configuration.Definition.EndpointId))
                .Select(x => x.configuration)
                .ToArray();
        }
    }
}

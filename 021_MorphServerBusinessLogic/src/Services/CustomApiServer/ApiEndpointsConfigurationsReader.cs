using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Kind of an IEndpointsConfigurationsReader that will not fail whenever there is a problem with a specific file, but will list the failure on the returned content instead.
    /// 
    /// Since the whole reading process should work within a readonly context ( i.e : it should allow to read the configurations of an environment pointed by an url that is no longer referenced by active modules )
    /// This works a bit like an IServerSpaceReader, but works directly with files
    /// 
    /// We need this approach allowing for errors to be returned as part of the returned content :
    /// Sometimes we need to trigger some actions after a config file writing, if the following directory read fails no action would be triggered and the content wouldn't reflect the novelty
    /// ( here typically the list of active modules is in-memory, namely in-memory routers needs updates )
    /// 
    /// => If the reading of endpoint files do not work, and if we don't want to 'startup' failures we need to get a return type that allow reading failure 
    /// </summary>    
    public class ApiEndpointsConfigurationsReader : EndpointConfigurationsReaderBase<ApiServerEndpointConfiguration, ApiEndpointConfigurationsContent>, IApiEndpointsConfigurationsReader
    {       
        public ApiEndpointsConfigurationsReader(IComputingAgentResolvingService agentResolvingService) : base(agentResolvingService)
        {         
        }

        protected override string FileExtension => ".endpoint";

        protected override ApiServerEndpointConfiguration ParseConfiguration(XDocument xdoc, string endpointName)
        {
            return ApiServerEndpointConfiguration.FromDocument(xdoc, endpointName);
        }

        /// <summary>
        /// The folder is created when missing, so a new environment reads as empty rather than
        /// failing.
        /// </summary>
        protected override bool ShouldCreateDirectoryIfNotExists => true;

        /// <summary>
        /// Used when the folder itself cannot be read: no envelopes are returned and the cause is
        /// wrapped with the path and space name.
        /// </summary>
        protected override ApiEndpointConfigurationsContent BuildFatalErrorResult(Exception fatalError, string locationPath, string spaceName)
        {
            return new ApiEndpointConfigurationsContent(
                OptionExt.SomeIfNotNull(new Exception($"Unable to read endpoint configurations files from '{locationPath}' for space '{spaceName}'", fatalError)),
                Array.Empty<Exception>(),
                Array.Empty<ApiEndpointConfigurationEnvelope>()
            );
        }

        protected override ApiEndpointConfigurationsContent BuildResult(
            IReadOnlyList<(string path, ApiServerEndpointConfiguration configuration)> successes, 
            IReadOnlyList<(string path, Exception ex)> errors)
        {
            // Sized for every success and every error, since each path yields exactly one
            // envelope.
            var configurations = new List<ApiEndpointConfigurationEnvelope>(successes.Count + errors.Count);

            // Add successful configurations
            foreach (var (path, configuration) in successes)
            {
                configurations.Add(new ApiEndpointConfigurationEnvelope(path, 
                    ApiEndpointConfigurationDataResult.NewOK(configuration)));
            }

            // Add failed configurations as FileAccessError
            foreach (var (path, ex) in errors)
            {
                // Read failures are kept as entries under their file path instead of being thrown,
                // so one bad file does not hide the others.
                configurations.Add(new ApiEndpointConfigurationEnvelope(path, 
                    ApiEndpointConfigurationDataResult.NewFileAccessError(new Exception("Read endpoint configuration error :" + ex.Message, ex))));
            }

            // Find duplicate IDs and replace them with DuplicatedId result type
            var duplicatedIds = FindDuplicateIds(successes.Select(x => x.configuration.Definition.EndpointId));            
            // Only successes can be duplicates; an id found twice is replaced on every file that
            // holds it, so none of the clashing definitions stays OK. FileAccessError entries are
            // left as they are.
            for ( var i = 0; i < configurations.Count; i++ )
            {
                var configEnvelope = configurations[i];
                if(configEnvelope.dataResult is ApiEndpointConfigurationDataResult.OK okConfig)
                {
                    if (duplicatedIds.Contains(okConfig.configuration.Definition.EndpointId))
                    {
                        configurations[i] = new ApiEndpointConfigurationEnvelope(
                            configEnvelope.filePath,
                            ApiEndpointConfigurationDataResult.NewDuplicatedId(okConfig.configuration.Definition.EndpointId));
                    }
                }                
            }

            // Per-file failures live inside the envelopes; the fatal option and the read error
            // list stay empty here.
            var configsContent = new ApiEndpointConfigurationsContent(            
                FSharpOption<Exception>.None,
                Array.Empty<Exception>(),
                configurations.ToArray());
            return configsContent;
        }

    }
}

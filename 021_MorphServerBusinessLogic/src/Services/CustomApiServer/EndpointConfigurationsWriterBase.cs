/*
 * Writes one endpoint's configuration as an XML file into the endpoints folder on the computing
 * agent resolved for a server space, and deletes such files. The document is serialized in memory,
 * pushed to a temporary file, and then moved over the destination after any existing destination
 * file is deleted. When the endpoint's name has changed, the file under the previous definition's
 * name is also removed. Subclasses supply the serialization, the endpoint names, the file paths
 * and the extension; every file operation goes through the agent's file system.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Derived types define naming and serialization; this base only orders the file operations.
    /// </summary>
    public abstract class EndpointConfigurationsWriterBase<TDefinition, TConfiguration> : IEndpointsConfigurationsWriter<TDefinition, TConfiguration>
    {
        private IComputingAgentResolvingService agentResolvingService;

        protected abstract string GetEndpointName(TConfiguration configuration);
        protected abstract string GetDefinitionEndpointName(TDefinition definition);

        protected abstract XDocument SerializeToDocument(TConfiguration configuration);

        protected abstract string GetFilePath(string locationPath, string endpointName);
        protected abstract string GetTmpFilePath(string locationPath, string endpointName);

        protected abstract string FileExtension { get; }

        protected EndpointConfigurationsWriterBase(IComputingAgentResolvingService agentResolvingService)
        {
            this.agentResolvingService = agentResolvingService;
        }

        /// <summary>
        /// Does nothing for a null or empty path, deletes only a file that exists, and swallows any
        /// failure from either the existence check or the delete.
        /// </summary>
        private static async Task SafeDeleteAsync(IAgentFileSystem agentFileSystem, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            try
            {
                if (await agentFileSystem.FileExistsAsync(filePath))
                {
                    await agentFileSystem.FileDeleteAsync(filePath);
                }

            }
            catch (Exception)
            {
                // see the caller
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null space, environment or configuration; the
        /// endpoints folder is created first when it is missing.
        /// </summary>
        public virtual async Task WriteConfigurationAsync(IServerSpace space, ApiServerEnvironment environment, TConfiguration configuration, FSharpOption<TDefinition> previousDefinition)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (environment == null) throw new ArgumentNullException(nameof(environment));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            var endpointsLocationPath = environment.EndpointsLocationPath.AsString();

            var agent = agentResolvingService.ResolveAgent(space);
            if (!await agent.FileSystem.DirectoryExistsAsync(endpointsLocationPath))
            {
                await agent.FileSystem.DirectoryCreateDirectoryAsync(endpointsLocationPath);
            }

            var endpointName = GetEndpointName(configuration);

            var document = SerializeToDocument(configuration);

            using (var ms = new MemoryStream())
            {
                document.Save(ms);
                // Saving leaves the stream positioned at its end, so it is rewound for the push to
                // read the whole document.
                ms.Seek(0, SeekOrigin.Begin);

                var tmpFilePath = GetTmpFilePath(endpointsLocationPath, endpointName);
                var destFilePath = GetFilePath(endpointsLocationPath, endpointName);

                // The finally runs on both success and failure; after a successful move the
                // temporary path normally no longer exists, so its deletion finds nothing.
                try
                {
                    await agent.FileSystem.PushFileCreateStream(tmpFilePath, ms, System.Threading.CancellationToken.None)
                        .ConfigureAwait(false);

                    // remove destination file it exists
                    await SafeDeleteAsync(agent.FileSystem, destFilePath);

                    // The destination is replaced only after the full document has reached the
                    // temporary file, so a failed push leaves the old destination file as it was.
                    await agent.FileSystem.FileMoveAsync(tmpFilePath, destFilePath);

                    // remove old file in case of normalziation or custom folder to same folder movement
                    if (previousDefinition.IsSome())
                    {
                        // The previous path is built with the same GetFilePath rule but from the
                        // previous definition's name, so a rename would otherwise leave the old
                        // file behind.
                        var previousModelPath = GetFilePath(endpointsLocationPath, GetDefinitionEndpointName(previousDefinition.Value));

                        // DO NOT REMOVE IF WE HAVE SAME
                        if (!string.Equals(previousModelPath, destFilePath, StringComparison.InvariantCultureIgnoreCase))
                            await SafeDeleteAsync(agent.FileSystem, previousModelPath);
                    }
                }
                finally
                {
                    // delete temporary file
                    await SafeDeleteAsync(agent.FileSystem, tmpFilePath);
                }
            }
        }


        /// <summary>
        /// A missing file is not an error; only the file for the current name is deleted.
        /// </summary>
        public async Task DeleteConfigurationAsync(IServerSpace space, ApiServerEnvironment environment, TConfiguration configuration)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (environment == null) throw new ArgumentNullException(nameof(environment));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            var agent = agentResolvingService.ResolveAgent(space);
            var path = environment.EndpointsLocationPath.AsString();
            // The path is built from the endpoint name plus FileExtension through
            // PathCombineAsync, not through GetFilePath as the writer uses.
            var file = GetEndpointName(configuration) + this.FileExtension;
            var configurationFilePath = await agent.FileSystem.PathCombineAsync(path, file);
            if (await agent.FileSystem.FileExistsAsync(configurationFilePath))
            {
                await agent.FileSystem.FileDeleteAsync(configurationFilePath);
            }
        }
    }

}

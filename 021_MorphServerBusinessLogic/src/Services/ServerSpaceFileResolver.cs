/*
 * Decides whether an initiator may download from or upload to a named space, and turns a
 * space-relative path into a path on the file system of the computing agent serving that space.
 * MapSpaceFilePath is the main path. It resolves the caller from a descriptor, looks up the space,
 * and runs the download or upload permission check through the authorization service. Only then
 * does it ask the agent's file system to map the path under the space's public folder. The agent
 * resolving service is fetched from the service provider at call time rather than injected.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Authorization.Operations;
using static Morph.Server.FSLogic.Authorization.Operations.FilesOperations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

using Morph.FSContracts;
using Microsoft.FSharp.Core;

using Morph.FSContracts.RunEnvironments;

namespace Morph.Server.BusinessLogic.Services
{
    public class ServerSpaceFileResolver : IServerSpaceFileResolver
    {
        private readonly ISpacesManager _spacesManager;
        private readonly IInitiatorContextResolver _initiatorContextResolver;
        private readonly IAuthorizationService _authorizationService;
        private readonly IServiceProvider _serviceProvider;


        public ServerSpaceFileResolver(ISpacesManager spacesManager,
            IInitiatorContextResolver initiatorContextResolver,
            IAuthorizationService authorizationService,
            IServiceProvider serviceProvider)
        {
            _spacesManager = spacesManager;
            _initiatorContextResolver = initiatorContextResolver;
            _authorizationService = authorizationService;
            _serviceProvider = serviceProvider;
        }



        /// <summary>
        /// Returns false instead of throwing when no space has the given name, so callers cannot
        /// tell a missing space from a denied one. Authorization is evaluated against a
        /// SpaceResource wrapping the resolved space, with FileDownload as the operation.
        /// </summary>
        public async Task<bool> CanDownloadFiles(InitiatorContext initiatorContext, string spaceName)
        {
            if (initiatorContext == null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            var resolvedSpace = _spacesManager.GetSpace(spaceName);
            if (resolvedSpace == null)
            {
                return false;
            }

            var authorizationSucceeded = (await _authorizationService.AuthorizeAsync(initiatorContext,
                new SpaceResource(resolvedSpace),
                FilesOperations.FileDownload)).Succeeded;

            return authorizationSucceeded;
        }

        /// <summary>
        /// Same flow as CanDownloadFiles, with FileUpload as the requested operation.
        /// </summary>
        public async Task<bool> CanUploadFiles(InitiatorContext initiatorContext, string spaceName)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            var resolvedSpace = _spacesManager.GetSpace(spaceName);
            if (resolvedSpace == null)
            {
                return false;
            }

            var authorizationSucceeded = (await _authorizationService.AuthorizeAsync(initiatorContext,
                new SpaceResource(resolvedSpace),
                FilesOperations.FileUpload)).Succeeded;

            return authorizationSucceeded;
        }


        /// <summary>
        /// Maps spacePublicPath to serverFileSystem
        /// </summary>
        public async Task<string> MapSpaceFilePath(InitiatorContextDescriptor initiatorContextDescriptor, string spaceName,
            string relativeFilePath, ServerSpaceFileAccessMode fileAccessMode)
        {
            if (initiatorContextDescriptor == null)
            {
                throw new ArgumentNullException(nameof(initiatorContextDescriptor));
            }

            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            if (relativeFilePath == null)
            {
                throw new ArgumentNullException(nameof(relativeFilePath));
            }

            // A descriptor that matches no known initiator yields an empty option, which is
            // reported as a plain exception rather than a null result.
            var initiatorContext = _initiatorContextResolver.TryResolve(initiatorContextDescriptor);
            if (initiatorContext.IsNone())
            {
                throw new Exception("InitiatorUser not found");
            }

            var resolvedInitiatorContext = initiatorContext.Value;

            // The space is looked up here so that a missing one throws. The permission helpers
            // below look it up again by name, and for a missing space they would only return
            // false.
            var space = _spacesManager.GetSpace(spaceName);
            if (space == null)
            {
                throw new Exception($"Space '{spaceName}' not found.");
            }

            // Any access mode other than Download or Upload throws NotSupportedException, so a new
            // enum member needs its own case here before paths can be mapped for it.
            switch (fileAccessMode)
            {
                case ServerSpaceFileAccessMode.Download:
                    {
                        var canDownload = await CanDownloadFiles(resolvedInitiatorContext, spaceName);
                        if (!canDownload)
                        {
                            throw new Exception("Downloading from this space is forbidden");
                        }

                        break;
                    }
                case ServerSpaceFileAccessMode.Upload:
                    {
                        var canUpload = await CanUploadFiles(resolvedInitiatorContext, spaceName);
                        if (!canUpload)
                        {
                            throw new Exception("Uploading to this space is forbidden");
                        }

                        break;
                    }
                default:
                    throw new NotSupportedException();
            }

            // Resolved on each call. GetRequiredService throws InvalidOperationException if no
            // IComputingAgentResolvingService is registered.
            var computingAgentsResolvingService = _serviceProvider.GetRequiredService<IComputingAgentResolvingService>();

            // The agent chosen for the space supplies the file system, so the returned path is in
            // that agent's terms.
            var agent = computingAgentsResolvingService.ResolveAgent(space);
            var agentFileSystem = agent.FileSystem;

            // The relative path is resolved against the space's public folder. An
            // UnauthorizedAccessException from the mapping is replaced by a generic exception with
            // a fixed message, without the original attached as inner exception.
            try
            {
                return await agentFileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, relativeFilePath);
            }
            catch (UnauthorizedAccessException)
            {
                throw new Exception("Access to this file is denied.");
            }

        }

        /// <summary>
        /// Explicit interface member that forwards its arguments unchanged to MapSpaceFilePath, so
        /// both entry points share the same checks and errors.
        /// </summary>
        async Task<string> IServerSpaceFileResolver.ResolveServerFileAsLocalFile(InitiatorContextDescriptor initiatorContextDescriptor, string spaceName, string relativeFilePath, ServerSpaceFileAccessMode accessMode)
        {
            return await MapSpaceFilePath(initiatorContextDescriptor: initiatorContextDescriptor, spaceName: spaceName, relativeFilePath: relativeFilePath, fileAccessMode: accessMode);
        }
    }
}

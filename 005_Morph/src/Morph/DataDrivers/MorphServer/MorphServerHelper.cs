/*
 * Decides, from an optional server execution context, whether files in a server space can be read
 * from the local file system instead of over HTTP. Space names are compared after trimming and
 * lower-casing, and an empty or missing name never matches. The check method also asks the
 * connected server for its status. The resolve method only compares the spaces, then hands the
 * request to the context's file resolver.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.RunEnvironments;

namespace Morph.DataDrivers.MorphServer
{
    public class MorphServerHelper
    {
        private readonly FSharpOption<ServerExecutionContext> _serverExecutionContext;

        public MorphServerHelper(FSharpOption<ServerExecutionContext> serverExecutionContext)
        {
            _serverExecutionContext = serverExecutionContext;
        }

        /// <summary>
        /// Can use local file system access by connecting directly to Morph Server
        /// </summary>
        public async Task<bool> CanOptimizeAndUseLocalFileAccessInsteadOfHttp(string spaceName, IServerConnection morphServerConnection, CancellationToken cancellationToken)
        {
            if (morphServerConnection == null)
                throw new ArgumentNullException(nameof(morphServerConnection));
            // A missing context (None) gives false without contacting the server.
            return await OptionExt.Match(_serverExecutionContext,
                async serverContext =>
                {
                    // Return true in the following case:
                    // 1. Same space is accessed;
                    // 2. The server morph with the same run id is alive
                    if (AreSameSpaces(serverContext, spaceName))
                    {
                        // Local access is allowed only when the live server reports the same
                        // instance run id as the context, so a server reporting no run id or a
                        // different one gives false.
                        var morphIsAlive = await morphServerConnection.ApiClient.GetServerStatusAsync(cancellationToken);
                        return morphIsAlive.InstanceRunId != null && morphIsAlive.InstanceRunId.Value == _serverExecutionContext.Value.InstanceRunId;
                    }
                    return false;
                },
                () => Task.FromResult(false));
        }


        private bool AreSameSpaces(ServerExecutionContext context, string spaceName)
        {
            var name1 = spaceName?.Trim()?.ToLower() ?? string.Empty;
            var name2 = context?.SpaceName?.Trim()?.ToLower() ?? string.Empty;
            // For example, " Space1 " and "space1" match, but two blank names do not, so an
            // unnamed space is never treated as the same space.
            return name1 != string.Empty && name2 != string.Empty && name1 == name2;
        }

        /// <summary>
        /// Only works, if server connection is established
        /// </summary>
        public async Task<ServerFileResolveResult> ResolveServerFileAsLocalFile(string spaceName, string relativeFilePath, ServerSpaceFileAccessMode accessMode)
        {
            // Only a null option is rejected here; in F# interop None is represented as null, so a
            // missing context throws rather than falling back to HTTP.
            if (_serverExecutionContext == null)
                throw new Exception("MorphServerSpaceFilesDataset can only be used, if a server instance is specified to the driver");

            // A space mismatch returns HttpFallback instead of throwing.
            return AreSameSpaces(_serverExecutionContext.Value, spaceName) ?
                ServerFileResolveResult.NewOk(await _serverExecutionContext.Value.ServerSpaceFileResolver.ResolveServerFileAsLocalFile(_serverExecutionContext.Value.InitiatorContextDescriptor, spaceName, relativeFilePath, accessMode)) :
                ServerFileResolveResult.HttpFallback;
        }
    }
}

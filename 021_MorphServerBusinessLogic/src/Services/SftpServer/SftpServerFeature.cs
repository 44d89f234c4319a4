/*
 * Holds the state of the SFTP feature for one space: its name, normalized name, root folder and
 * file system provider. Shutting it down unregisters the space from the SFTP server service.
 */
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class SftpServerFeature(string spaceName, AgentFileSystemProvider provider, string rootFolder, ISftpServerService serverService) : ISftpServerFeature
    {
        private readonly ISftpServerService _serverService = serverService ?? throw new ArgumentNullException(nameof(serverService));

        public String RootFolder { get; } = rootFolder ?? throw new ArgumentNullException(nameof(rootFolder));

        /// <summary>
        /// Unregistration gets 30 seconds before its token is cancelled. The original space name is
        /// passed, not the normalized one.
        /// </summary>
        public async Task ShutdownAsync()
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            await _serverService.UnregisterSpaceAsync(SpaceName, cts.Token);
        }

        public string SpaceName { get; } = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
        public string SpaceNameNormalized { get; } = SpaceBaseHelper.NormalizeName(spaceName);

        public AgentFileSystemProvider FileSystemProvider { get; } = provider ?? throw new ArgumentNullException(nameof(provider)); 
    }
}

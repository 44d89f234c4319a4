using System;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// A change of the SFTP server's configuration; it replaces the stored one whole.
    /// </summary>
    [Serializable]
    public sealed class SaveSftpServerConfigurationRequest
    {
        public readonly SftpServerConfiguration updatedConfiguration;

        public SaveSftpServerConfigurationRequest(SftpServerConfiguration updatedConfiguration)
        {
            this.updatedConfiguration = updatedConfiguration ?? throw new ArgumentNullException(nameof(updatedConfiguration));
        }
    }
}

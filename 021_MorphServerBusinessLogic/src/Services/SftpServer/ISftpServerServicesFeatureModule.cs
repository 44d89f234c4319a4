using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    /// <summary>
    /// The SFTP feature of one space, as the SFTP orchestrator keeps it.
    /// </summary>
    public interface ISftpServerServicesFeatureModule : ISpaceFeatureModule<ISftpServerFeature>
    {
    }
}

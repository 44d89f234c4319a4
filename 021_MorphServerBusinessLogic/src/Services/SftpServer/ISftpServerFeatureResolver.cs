/*
 * Finds the SFTP feature for a space name, or returns every active one as an array.
 */
namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpServerFeatureResolver
{
    ISftpServerFeature GetForSpace(string spaceName);
    ISftpServerFeature[] GetAllActiveSftpFeatures();
}

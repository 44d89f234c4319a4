/*
 * Builds a WebTaskEntity from a WebTaskRow, with Password as the only value passed through the
 * key's EncryptStringAndJoinWithInitVector. The source ids, alias, description and asset link keep
 * their row values unchanged. The connection-string host, database, username and
 * integrated-security values are also copied unchanged.
 */
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    public class WebTaskEntityMapper
    {
        public static WebTaskEntity mapEntity(byte[] key, WebTaskRow webTask)
        {
            return new WebTaskEntity
            {
                Id = webTask.Id,
                WebSpaceSourceId = webTask.WebSpaceSourceId,
                WebTaskSourceId = webTask.WebTaskSourceId,
                WebTaskSourceAlias = webTask.WebTaskSourceAlias,
                WebTaskSourceDescription = webTask.WebTaskSourceDescription,
                WebTaskSourceAssetLink = webTask.WebTaskSourceAssetLink,
                Password = key.EncryptStringAndJoinWithInitVector(webTask.Password),
                ConnectionStringHostId = webTask.ConnectionStringHostId,
                ConnectionStringDatabase = webTask.ConnectionStringDatabase,
                ConnectionStringUsername = webTask.ConnectionStringUsername,
                ConnectionStringIntegratedSecurity = webTask.ConnectionStringIntegratedSecurity,
            };
        }
    }
}

using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserLoginsRepository
    {
        public UserLoginsRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.context = context;
        }
    }
}

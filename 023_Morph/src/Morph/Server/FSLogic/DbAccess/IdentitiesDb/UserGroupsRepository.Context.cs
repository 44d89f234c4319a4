using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public UserGroupsRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.context = context;
        }

        /// <summary>The sort and lookup form of a group name: trimmed, lower case.</summary>
        internal string normalizeName(string displayName) => (displayName ?? string.Empty).Trim().ToLowerInvariant();
    }
}

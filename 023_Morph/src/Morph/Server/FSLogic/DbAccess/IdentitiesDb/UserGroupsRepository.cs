/*
 * Holds the lock, the signature-key configuration and the data context that every
 * UserGroupsRepository partial method uses.
 */
using System;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    [Serializable]
    public partial class UserGroupsRepository : IUserGroupsRepository
    {
        internal ISyncReadWriteLock @lock;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        internal object context;
    }
}

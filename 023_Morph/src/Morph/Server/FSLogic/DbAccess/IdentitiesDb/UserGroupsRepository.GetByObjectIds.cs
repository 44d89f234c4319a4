/*
 * Runs findByGroupObjectIds inside the read lock, so both the query and the mapping happen while
 * the lock is held.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public UserGroupEntity[] GetByObjectIds(IdPId idPId, StrictIdPObjectId[] groupObjectIds)
        {
            this.@lock.EnterReadLock();
            try
            {
                return this.findByGroupObjectIds(idPId, groupObjectIds);
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}

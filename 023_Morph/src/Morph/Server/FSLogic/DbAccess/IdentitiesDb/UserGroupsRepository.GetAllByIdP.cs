/*
 * Returns all groups of one identity provider by running findByIdPId inside the repository's read
 * lock, which is released in finally even if the query throws.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public UserGroupEntity[] GetAllByIdP(IdPId idPId)
        {
            this.@lock.EnterReadLock();
            try
            {
                return this.findByIdPId(idPId);
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}

/*
 * Looks up a user group by id under the read lock and, if it is found, marks its row for deletion
 * and returns its mapped data. A missing id returns null, which is F# None.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public FSharpOption<UserGroupEntity> DeleteUserGroup(UserGroupId id)
        {
            this.@lock.EnterReadLock();
            try
            {
                FSharpOption<SqlEntity> found = this.tryFindById(id);
                if (found != null)
                {
                    SqlEntity res = found.Value;
                    byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

                    // The row is marked for deletion before it is mapped, so the returned entity
                    // carries the values the row had when it was deleted.
                    res.Delete();

                    return FSharpOption<UserGroupEntity>.Some(UserGroupMapper.mapEntity(signatureKey, res));
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}

/*
 * Fetches one group by id under the read lock and maps it with the signature key. An unknown id
 * returns null, which is F# None.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public FSharpOption<UserGroupEntity> GetById(UserGroupId userGroupId)
        {
            this.@lock.EnterReadLock();
            try
            {
                FSharpOption<SqlEntity> found = this.tryFindById(userGroupId);
                // The key is fetched before the null check, so the key configuration is read even
                // when the group is missing.
                byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

                if (found == null)
                {
                    return null;
                }

                return FSharpOption<UserGroupEntity>.Some(UserGroupMapper.mapEntity(signatureKey, found.Value));
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}

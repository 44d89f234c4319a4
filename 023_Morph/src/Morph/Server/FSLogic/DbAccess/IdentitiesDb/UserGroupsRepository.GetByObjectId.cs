/*
 * Fetches the single group for a provider id and external object id through tryFindByGroupObjectId
 * under the read lock, then maps it with the signature key. No match returns null, which is F#
 * None.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public FSharpOption<UserGroupEntity> GetByObjectId(IdPId idPId, StrictIdPObjectId groupObjectId)
        {
            this.@lock.EnterReadLock();
            try
            {
                FSharpOption<SqlEntity> found = this.tryFindByGroupObjectId(idPId, groupObjectId);
                byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

                // Null here means no row matched; more than one match never arrives here, because
                // SingleOrDefault throws in that case.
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

/*
 * Returns every main.UserGroups row whose IdpId equals the provider id, unordered and unpaged,
 * each mapped with the user-identities signature key. It takes no lock itself; GetAllByIdP
 * supplies the lock.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using FSharp.Data.Sql.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        internal UserGroupEntity[] findByIdPId(IdPId idPId)
        {
            var idPIsAsString = idPId._id;
            IQueryable<SqlEntity> queryResult = ((ISqlDataContext)this.context).CreateEntities("main.UserGroups")
                .Where(item => item.GetColumn<string>("IdpId") == idPIsAsString);

            var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

            return queryResult.AsEnumerable().Select(x => UserGroupMapper.mapEntity(signatureKey, x)).ToArray();
        }
    }
}

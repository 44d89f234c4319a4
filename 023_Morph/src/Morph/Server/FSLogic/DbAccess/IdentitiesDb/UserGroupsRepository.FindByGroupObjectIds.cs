/*
 * Returns the groups of one identity provider whose external object ids appear in a given list,
 * each mapped with the signature key. The method takes no lock itself; GetByObjectIds wraps it in
 * the read lock.
 */
using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using FSharp.Data.Sql;
using FSharp.Data.Sql.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        internal UserGroupEntity[] findByGroupObjectIds(IdPId idPId, StrictIdPObjectId[] groupObjectIds)
        {
            var idPIsAsString = idPId._id;

            // An empty id array returns an empty result without running a query.
            if (groupObjectIds != null && groupObjectIds.Length == 0)
                return Array.Empty<UserGroupEntity>();

            string[] objIdsAsStrings = groupObjectIds.Select(objId => objId._value).ToArray();

            // A row must match the provider id and also one of the object ids; the Contains call
            // over objIdsAsStrings does the membership test.
            IQueryable<SqlEntity> queryResult = ((ISqlDataContext)this.context).CreateEntities("main.UserGroups")
                .Where(ug => ug.GetColumn<string>("IdpId") == idPIsAsString && objIdsAsStrings.Contains(ug.GetColumn<string>("ExtGroupObjectId")));

            byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

            return queryResult.AsEnumerable().Select(x => UserGroupMapper.mapEntity(signatureKey, x)).ToArray();
        }
    }
}

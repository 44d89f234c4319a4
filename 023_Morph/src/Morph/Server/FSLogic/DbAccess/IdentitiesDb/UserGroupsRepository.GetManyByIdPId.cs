/*
 * Returns one page of a provider's groups sorted by NameNormalized, together with a flag that
 * tells whether more rows follow. It asks the database for one row beyond the page size and maps
 * the rows with the signature key. The extra row is used only to set the flag. Everything runs
 * under the read lock.
 */
using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using FSharp.Data.Sql.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public Tuple<UserGroupEntity[], bool> GetManyByIdPId(IdPId idPId, OrderedSkipTakePaging<UserGroupsDashboardOrderBy> paging)
        {
            this.@lock.EnterReadLock();
            try
            {
                string normalizedLookupString = idPId._id;

                IQueryable<SqlEntity> queryResult = ((ISqlDataContext)this.context).CreateEntities("main.UserGroups")
                    .Where(g => g.GetColumn<string>("IdpId") == normalizedLookupString)
                    .OrderBy(g => g.GetColumn<string>("NameNormalized"))
                    .Skip(paging.skip)
                    .Take(paging.take + 1); // Requests one more so can check pagination

                byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

                UserGroupEntity[] result = queryResult.AsEnumerable().Select(x => UserGroupMapper.mapEntity(signatureKey, x)).ToArray();

                // Example: with skip 20 and take 10, the query requests 11 rows. If 11 come back,
                // the last one is dropped and the flag is true. If 10 or fewer come back, all are
                // returned and the flag is false.
                if (result.Length > paging.take)
                {
                    //returned one more, set to true for pagination
                    var trimmedArray = result.Take(result.Length - 1).ToArray(); // Remove the extra item
                    return new Tuple<UserGroupEntity[], bool>(trimmedArray, true);
                }
                else
                { //didnt return extra from select, false for pagination
                    return new Tuple<UserGroupEntity[], bool>(result, false);
                }
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}

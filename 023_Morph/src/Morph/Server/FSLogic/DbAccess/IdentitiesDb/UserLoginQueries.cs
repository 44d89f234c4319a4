using System.Linq;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    internal static class ComparisonHelpers
    {
        /// <summary>
        /// The sign-in lookups of the logins repository: a login of the provider found by the user's
        /// object id (strict logins), or by the name a deferred login was made with, whatever its case
        /// and outer spaces (as AddUserLogin stores it normalized).
        /// </summary>
        internal static class UserLoginQueries
        {
            internal static IQueryable<SqlEntity> QueryByStrictObjectId(UserLoginsRepository repository, string idPId, StrictIdPObjectId strictObjectId)
            {
                var objectId = strictObjectId._value;
                return ((ISqlDataContext)repository.context).CreateEntities("main.UserLogins")
                    .Where(x => x.GetColumn<string>("IdpId") == idPId && x.GetColumn<string>("LinkType") == "Strict"
                        && x.GetColumn<string>("UserObjectId") == objectId);
            }

            internal static IQueryable<SqlEntity> QueryByDeferredObjectId(UserLoginsRepository repository, QueryUserLoginsDbRequest request, string idPId, DeferredIdPObjectId deferredObjectId)
            {
                var normalized = deferredObjectId._value.ToLowerInvariant().Trim();
                return ((ISqlDataContext)repository.context).CreateEntities("main.UserLogins")
                    .Where(x => x.GetColumn<string>("IdpId") == idPId && x.GetColumn<string>("DeferredLinkObjectIdNormalized") == normalized);
            }
        }
    }
}

/*
 * Finds the single main.UserGroups row that matches both the provider id and the AsDbString form
 * of the object id. It returns null (F# None) when no row matches, and SingleOrDefault throws if
 * more than one row matches.
 */
using Morph.Server.FSLogic.Models;
using FSharp.Data.Sql.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        internal Microsoft.FSharp.Core.FSharpOption<SqlEntity> tryFindByGroupObjectId(IdPId idPId, StrictIdPObjectId groupObjectId)
        {
            var idPIsAsString = idPId._id;
            SqlEntity item = ((ISqlDataContext)this.context).CreateEntities("main.UserGroups")
                .Where(x => x.GetColumn<string>("IdpId") == idPIsAsString && x.GetColumn<string>("ExtGroupObjectId") == groupObjectId.AsDbString)
                .SingleOrDefault();

            return item == null ? null : Microsoft.FSharp.Core.FSharpOption<SqlEntity>.Some(item);
        }
    }
}

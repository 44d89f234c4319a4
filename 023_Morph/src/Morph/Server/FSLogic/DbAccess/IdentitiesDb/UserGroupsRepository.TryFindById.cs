/*
 * Finds the row whose UserGroupId text equals the id's string form and returns it wrapped in Some,
 * or null (F# None) when there is none. SingleOrDefault throws if several rows share the id.
 */
using Morph.Server.FSLogic.Models;
using FSharp.Data.Sql.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        internal Microsoft.FSharp.Core.FSharpOption<SqlEntity> tryFindById(UserGroupId id)
        {
            var idAsString = id._id.ToString();
            SqlEntity item = ((ISqlDataContext)this.context).CreateEntities("main.UserGroups")
                .Where(x => x.GetColumn<string>("UserGroupId") == idAsString)
                .SingleOrDefault();

            return item == null ? null : Microsoft.FSharp.Core.FSharpOption<SqlEntity>.Some(item);
        }
    }
}

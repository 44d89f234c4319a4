/*
 * Returns the groups whose UserGroupId is among the given ids, mapped with the signature key while
 * the read lock is held.
 */
using System.Collections.Generic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using FSharp.Data.Sql.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public UserGroupEntity[] GetByIds(IEnumerable<UserGroupId> ids)
        {
            this.@lock.EnterReadLock();
            try
            {
                // Ids are converted to strings to match the text UserGroupId column. Ids with no
                // matching row are simply absent, so the result can be shorter than the input.
                IEnumerable<string> args = ids.Select(id => id._id.ToString());

                IQueryable<SqlEntity> matches = ((ISqlDataContext)this.context).CreateEntities("main.UserGroups")
                    .Where(item => args.Contains(item.GetColumn<string>("UserGroupId")));

                byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

                UserGroupEntity[] result = matches
                    .AsEnumerable()
                    .Select(x => UserGroupMapper.mapEntity(signatureKey, x))
                    .ToArray();

                return result;
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}

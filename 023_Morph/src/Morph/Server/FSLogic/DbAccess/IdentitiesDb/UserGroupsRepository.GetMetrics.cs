/*
 * Counts all rows in main.UserGroups across every identity provider and wraps the count in
 * GroupsMetrics. The count runs inside the read lock, and the result is returned after the lock is
 * released.
 */
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using FSharp.Data.Sql.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public GroupsMetrics GetMetrics()
        {
            this.@lock.EnterReadLock();
            GroupsMetrics metrics;
            try
            {
                metrics = new GroupsMetrics(((ISqlDataContext)this.context).CreateEntities("main.UserGroups").Count());
            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return metrics;
        }
    }
}

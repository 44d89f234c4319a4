/*
 * Updates an existing group's notes and search lookup, stamps LastUpdated with the current Unix
 * milliseconds, re-signs the row and returns it mapped with the signature key. The row is found by
 * id, and a missing id throws an Exception with the message User Group not found.
 */
using System;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.CSContracts.Util;
using FSharp.Data.Sql;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public UserGroupEntity UpdateGroup(UpdateUserGroupDbRequest request)
        {
            this.@lock.EnterReadLock();
            try
            {
                byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

                FSharpOption<SqlEntity> found = this.tryFindById(request.UserGroupId);
                if (found != null)
                {
                    // The stored row goes through failIfSignatureMismatch with the key before any
                    // column is changed. setSignature is called only after all three columns are
                    // set.
                    SqlEntity res = UserGroupMapper.failIfSignatureMismatch(signatureKey, found.Value);

                    res.SetColumn("LastUpdated", DateTimeUtil.ToUnixTimestampMilliseconds(System.DateTime.UtcNow));
                    ((IColumnHolder)res).SetColumnOption("Notes", request.Notes.Notes);
                    res.SetColumn("SearchLookup", request.SearchLookup);

                    return UserGroupMapper.mapEntity(signatureKey, UserGroupMapper.setSignature(signatureKey, res));
                }
                else
                {
                    throw new Exception("User Group not found");
                }
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}

using System;

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// Supported columns to order user groups by.
    /// <See cref="GetUserGroupsOrderedRequestForUI"/>
    /// </summary>
    [Serializable]
    public enum UserGroupsDashboardOrderBy
    {
        /// <summary>
        /// Order by userGroupId
        /// </summary>
        UserGroupId = 1,
        /// <summary>
        /// Order by user grouo name
        /// </summary>
        GroupName = 2,
        /// <summary>
        /// Order by user group create notes
        /// </summary>
        Notes = 3,
        /// <summary>
        /// Order by user group status
        /// </summary>
        Status = 5
    }
}

using System;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// How many user accounts the identities store holds.
    /// </summary>
    [Serializable]
    public sealed class UsersMetrics
    {
        public UsersMetrics(int totalCount)
        {
            this.TotalCount = totalCount;
        }

        public int TotalCount { get; }
    }
}

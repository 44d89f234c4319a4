using System;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// How many user groups the identities store holds.
    /// </summary>
    [Serializable]
    public sealed class GroupsMetrics
    {
        public GroupsMetrics(int totalCount)
        {
            this.TotalCount = totalCount;
        }

        public int TotalCount { get; }
    }
}

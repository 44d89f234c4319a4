using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// One partition a gateway push trigger can watch (a SharePoint site's part, as the gateway lists them): its id and
    /// its name (an F# record).
    /// </summary>
    [Serializable]
    public sealed class PartitionItem
    {
        public PartitionItem(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public string Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// The partitions the gateway lists for a push trigger's configuration, in the gateway's order (an F# record).
    /// </summary>
    [Serializable]
    public sealed class PartitionsListResponse
    {
        public PartitionsListResponse(PartitionItem[] items)
        {
            this.Items = items;
        }

        public PartitionItem[] Items { get; }
    }
}

using System;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    /// <summary>
    /// A space to be given an advanced space licence of a pack (the admin API builds it from the space
    /// name, pack name and tags it is sent).
    /// </summary>
    [Serializable]
    public sealed class AddConsumerSpaceRequest
    {
        public AddConsumerSpaceRequest(string spaceName, string packName, string tags)
        {
            this.SpaceName = spaceName;
            this.PackName = packName;
            this.Tags = tags;
        }

        public string SpaceName { get; }
        public string PackName { get; }
        public string Tags { get; }
    }
}

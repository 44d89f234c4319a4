using System;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    /// <summary>
    /// The changeable columns of an advanced space licence assignment (its pack and tags; the space
    /// name, times and row version are kept by the store).
    /// </summary>
    [Serializable]
    public sealed class UpdateAdvancedSpaceDbDataRequest
    {
        public UpdateAdvancedSpaceDbDataRequest(string packName, string tags)
        {
            this.PackName = packName;
            this.Tags = tags;
        }

        public string PackName { get; }
        public string Tags { get; }
    }
}

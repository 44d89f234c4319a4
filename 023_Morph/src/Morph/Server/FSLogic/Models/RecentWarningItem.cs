using System;

using Morph.CSContracts.Errors;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A warning paired with when it was recorded, like RecentStatusItem.
    /// </summary>
    [Serializable]
    public sealed class RecentWarningItem
    {
        internal Warning warning;
        internal DateTime timestamp;

        public RecentWarningItem(DateTime timestamp, Warning warning)
        {
            this.timestamp = timestamp;
            this.warning = warning;
        }

        public DateTime Timestamp => timestamp;

        public Warning Warning => warning;
    }
}

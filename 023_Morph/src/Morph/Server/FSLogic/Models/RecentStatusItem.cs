using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents a known timestamped status
    /// </summary>
    [Serializable]
    public sealed class RecentStatusItem
    {
        /// <summary>
        /// Pairs the status text with when it was recorded.
        /// </summary>
        internal DateTime timestamp;
        internal string statusText;

        public RecentStatusItem(DateTime timestamp, string statusText)
        {
            this.timestamp = timestamp;
            this.statusText = statusText;
        }

        public DateTime Timestamp => timestamp;

        public string StatusText => statusText;
    }
}

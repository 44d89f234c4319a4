/*
 * Holds a connector's last-update time, fixed at construction. Clone copies it with
 * MemberwiseClone into a new instance.
 */
using System;

namespace Morph.CSContracts.DataConnectors
{
    public sealed class DataConnectorMetadata
    {
        private readonly DateTime _lastUpdated;
        public DataConnectorMetadata(DateTime lastUpdated)
        {
            _lastUpdated = lastUpdated;
        }

        public DateTime LastUpdated => _lastUpdated;

        /// <summary>
        /// Shallow clone.
        /// </summary>
        public DataConnectorMetadata Clone() => (DataConnectorMetadata)this.MemberwiseClone();
    }
}

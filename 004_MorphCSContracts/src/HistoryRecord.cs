/*
 * Holds an id, a timestamp and three text values for one history record.
 */
namespace Morph.CSContracts
{
    using System;

    /// <summary>
    /// A numbered, time-stamped record.
    /// </summary>
    internal sealed partial class HistoryRecord
    {
        private long id;

        private DateTime timestamp;

        private string name;

        private string location;

        private string description;

        public HistoryRecord(long id, DateTime timestamp, string name, string location, string description)
        {
            this.Id = id;
            this.Timestamp = timestamp;
            // Name, location and description each throw ArgumentNullException with their own
            // parameter name when null, while id and timestamp are taken as given.
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Location = location ?? throw new ArgumentNullException(nameof(location));
            this.Description = description ?? throw new ArgumentNullException(nameof(description));
        }

        /// <summary>
        /// Assigns nothing, so the fields keep their defaults.
        /// </summary>
        public HistoryRecord()
        {
        }
    }
}

using System;
using App.Connectors;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Helpers
{
    /// <summary>
    /// Numbers the events of the bus: an id holds, from the high bits down, the milliseconds since the epoch start,
    /// the shard id and a counter of the events within one millisecond (the widths and the epoch are set by
    /// <see cref="EventIdSettings"/>). Ids given by one generator always grow; when a millisecond's counter is used up,
    /// or a timestamp is older than the last one, the id goes on from the last one.
    /// </summary>
    public sealed class EventIdSequenceGenerator : IEventIdSequenceGenerator
    {
        internal static long epochStart;

        internal static long shardId;

        internal static int shardBits;

        internal static int eventAutoIncBits;

        private readonly object _lock = new object();

        private long _lastStep = -1;

        private long _counter;

        public EventIdSequenceGenerator()
        {
            // Reading the settings class runs its initializer, which sets the static values above.
            _ = EventIdSettings.GeneratorInitState;
        }

        public long GenerateNext(DateTime dateTimeUtc)
        {
            long step = (dateTimeUtc.ToUniversalTime().Ticks - epochStart) / TimeSpan.TicksPerMillisecond;
            long maxCounter = (1L << eventAutoIncBits) - 1;
            lock (this._lock)
            {
                if (step > this._lastStep)
                {
                    this._lastStep = step;
                    this._counter = 0;
                }
                else if (this._counter < maxCounter)
                {
                    this._counter++;
                }
                else
                {
                    this._lastStep++;
                    this._counter = 0;
                }

                return (this._lastStep << (shardBits + eventAutoIncBits)) | (shardId << eventAutoIncBits) | this._counter;
            }
        }
    }
}

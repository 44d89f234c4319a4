using System;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Numbers the events of the bus from their timestamps: the id is the event's time in ticks (UTC), raised past the
    /// last id given, so ids follow the events' time and never repeat.
    /// </summary>
    public sealed class EventIdSequenceGenerator : IEventIdSequenceGenerator
    {
        private readonly object _lock = new object();

        private long _last;

        public long GenerateNext(DateTime dateTimeUtc)
        {
            long candidate = dateTimeUtc.ToUniversalTime().Ticks;
            lock (this._lock)
            {
                this._last = candidate > this._last ? candidate : this._last + 1;
                return this._last;
            }
        }
    }
}

/*
 * Hands out one shared throttle per scope key; a new scope gets an unlimited zero-quota bucket
 * until its quotas are refreshed.
 */
using System.Collections.Concurrent;

namespace Morph.DataDrivers.Common.Throttle
{
    public class ThrottleFactory : IThrottleFactory
    {
        private readonly ConcurrentDictionary<object, IThrottle> _dictionary = new ConcurrentDictionary<object, IThrottle>();
        public IThrottle GetThrottle(object scope)
        {
            return _dictionary.AddOrUpdate(scope, k => new AsyncTokenBucket(), (k, v) => v);
        }
    }
}

/*
 * Looks up computation signal strategies by type. The injected strategies are indexed once, in the
 * constructor, by the NotificationStrategyType each one reports. Get returns the matching strategy
 * and throws when no strategy has that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy
{
    public class SignalNotificationStrategyResolver : ISignalNotificationStrategyResolver
    {
        private Dictionary<NotificationStrategyType, IComputationSignalNotificationStrategy> _strategies;

        public SignalNotificationStrategyResolver(IEnumerable<IComputationSignalNotificationStrategy> strategies)
        {
            // ToDictionary throws when two strategies report the same type, so a duplicate
            // registration fails when the resolver is built.
            _strategies = strategies.ToDictionary(x=>x.NotificationStrategyType, x=>x); 
        }

        public IComputationSignalNotificationStrategy Get(NotificationStrategyType notificationStrategyType)
        {
            if (_strategies.TryGetValue(notificationStrategyType, out var strategy))
                return strategy;

            throw new Exception($"Computation Signal Notification Strategy not found for {notificationStrategyType}");
        }
    }
}

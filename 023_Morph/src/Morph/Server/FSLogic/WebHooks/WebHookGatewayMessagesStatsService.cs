/*
 * Tracks message usage for each run session in a TTL dictionary keyed by session id.
 * SaveRequestInfo creates or replaces the record with request data only. SaveConfirmationInfo adds
 * confirmation data, but only to a record that already exists and has not expired. Each write sets
 * expiry to the current UTC time plus ttl.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using System;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Interfaces;
    
    
    [global::System.Serializable()]
    public partial class WebHookGatewayMessagesStatsService : global::Morph.Server.FSLogic.Interfaces.IWebHookGatewayMessagesStatsService
    {
        
        internal global::Morph.Server.FSLogic.Interfaces.ITTLConcurrentDictionary<System.Guid, global::Morph.FSContracts.GatewayMessagesUsage> stats;
        
        internal global::System.TimeSpan ttl;
        
        public void SaveRequestInfo(global::System.Guid runSessionId, global::Morph.FSContracts.RequestedMessagesUsageData data)
        {
            var matchValue = new global::Morph.FSContracts.GatewayMessagesUsage(runSessionId, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.FSContracts.RequestedMessagesUsageData>.Some(data), null);
            global::Morph.FSContracts.GatewayMessagesUsage _tups;
            // The stored value carries no confirmation data. A ttl of 10 minutes makes a save at
            // time t expire at t + 10 minutes.
            _tups = stats.AddOrUpdate(runSessionId, matchValue, global::System.DateTime.UtcNow.Add(this.ttl));
        }
        public void SaveConfirmationInfo(global::System.Guid runSessionId, global::Morph.FSContracts.ConfirmationMessagesUsageData data)
        {
            var matchValue = stats.TryGetValueOption(runSessionId);
            // A null option means no live record, so the confirmation is dropped.
            if (matchValue != null)
            {
                var usage = matchValue.Value;
                bool _tups;
                // Keeps the stored session id and request data and refreshes the expiry.
                _tups = stats.TryUpdate(runSessionId, new global::Morph.FSContracts.GatewayMessagesUsage(usage.SessionId, usage.Messages, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.FSContracts.ConfirmationMessagesUsageData>.Some(data)), global::System.DateTime.UtcNow.Add(this.ttl));
            }
        }
    }
}

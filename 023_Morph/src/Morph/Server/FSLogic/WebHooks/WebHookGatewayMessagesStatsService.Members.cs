using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.WebHooks
{
    // The rest of the gateway message stats: the store it keeps per run session (each entry lives ttl after its
    // last write) and the reads of it.
    public partial class WebHookGatewayMessagesStatsService
    {
        public WebHookGatewayMessagesStatsService(ITTLConcurrentDictionary<Guid, GatewayMessagesUsage> stats, TimeSpan ttl)
        {
            this.stats = stats ?? throw new ArgumentNullException(nameof(stats));
            this.ttl = ttl;
        }

        public FSharpOption<GatewayMessagesUsage> Forget(Guid runSessionId) => this.stats.TryRemoveItemOption(runSessionId);

        public FSharpOption<GatewayMessagesUsage> GetStats(Guid runSessionId) => this.stats.TryGetValueOption(runSessionId);
    }
}

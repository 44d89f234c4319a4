/*
 * Reports how a client key is used, as named counters.
 */
using System.Collections.Generic;
using System.Linq;

namespace Morph.WebHook.ApiModels
{
    public class KeyUsageResponse
    {
        public string ClientId { get; set; }
        public string PublicKeyHash { get; set; }
        public bool InUse
        {
            // Derived from the counters: {a:0, b:2} gives true, and an empty dictionary gives
            // false; the setter ignores input.
            get => UsageCounters.Values.Sum() > 0;
            set { }
        }
        
        public Dictionary<string, int> UsageCounters { get; set; } = new Dictionary<string, int>();
    }    
}

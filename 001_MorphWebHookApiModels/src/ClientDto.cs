/*
 * Client account record that combines identity, encryption key, state, quotas, usage metrics,
 * credits and the last-use time for each user agent.
 */
using System;
using System.Collections.Generic;
using Morph.WebHook.ApiModels.Client;

namespace Morph.WebHook.ApiModels
{
    public class ClientDto
    {
        public string Id { get; set; }
        /// <summary>
        /// Defaults to local time, not UTC, at construction unless a caller or deserializer
        /// overwrites it.
        /// </summary>
        public DateTime CreationDate { get; set; } = DateTime.Now;

        public string ClientName { get; set; }
        public string Email { get; set; }
        
        public EncryptionKey EncryptionKey { get; set; }
        
        public ClientState State { get; set; }
        public Quotas Quotas { get; set; }
        public ClientUsageMetricDto Usage { get; set; }
        public List<ClientCreditDto> Credits { get; set; }

        public Dictionary<string, DateTime> UserAgentLastUsed { get; set; }
    }
}

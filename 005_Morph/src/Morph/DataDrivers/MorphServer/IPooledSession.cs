/*
 * Contract for a pooled server session: the API client, its open session and the connector it was
 * built from, plus a settable last-used time and a connection flag.
 */
using System;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Model;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.MorphServer
{
    public interface IPooledSession
    {
        public ExtendedMorphServerApiClient ApiClient { get; }
        
        public ApiSession Session { get; }
        
        public MorphServerDataConnector Connector { get; }
        
        public DateTime LastUsed { get; set; }
        
        public bool IsConnected { get; }
    }
}

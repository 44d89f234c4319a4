using System;

namespace Morph.Server.Sdk.Model
{
    public enum ServerStatusCode
    {
        /// <summary>The server answers requests.</summary>
        Ready,
        /// <summary>The server is starting or stopping; ask again shortly.</summary>
        Working,
        Error
    }

    /// <summary>What the server says about itself (GET server/status).</summary>
    public class ServerStatus
    {
        public ServerStatusCode StatusCode { get; set; } = ServerStatusCode.Error;

        public string StatusMessage { get; set; }

        public Version Version { get; set; }

        /// <summary>Changes each time the server process starts; null when the server sends none.</summary>
        public Guid? InstanceRunId { get; set; }
    }
}

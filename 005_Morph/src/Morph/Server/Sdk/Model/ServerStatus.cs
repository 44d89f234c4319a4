using System;

namespace Morph.Server.Sdk.Model
{
    public enum ServerStatusCode
    {
        /// <summary>The server answers requests.</summary>
        Ready,
        /// <summary>The server is starting or stopping; ask again shortly.</summary>
        Working,
        Error,
        /// <summary>The server is going down (the desktop server link reads it and does not wait).</summary>
        ServerIsStopping,
        /// <summary>The server is not running.</summary>
        ServerStopped,
        /// <summary>The names the desktop server link reads for Ready, Working and Error.</summary>
        Ok = Ready,
        ServerIsStarting = Working,
        UnknownError = Error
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

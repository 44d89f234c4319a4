namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy
{
    /// <summary>
    /// Wraps a singleton gRPC service proxy without disposing the underlying channel.
    /// The channel lifecycle is managed by the parent pool.
    /// </summary>
    public class GrpcProxyClientWrapper<T> : ProxyClientBase<T> where T : class
    {
        /// <summary>
        /// Calling Dispose on this wrapper never disposes the client or the channel. Their lifetime
        /// belongs to the pool.
        /// </summary>
        private readonly T _client;

        public GrpcProxyClientWrapper(T client)
        {
            _client = client;
        }

        public override T GetChannel() => _client;

        // Dispose is intentionally not overridden to prevent
        // disposal of the underlying channel which is shared across calls
        // and managed by the parent pool.
    }
}

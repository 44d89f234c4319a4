using Morph.DataDrivers.MorphServer;

namespace Morph.Engine
{
    public sealed partial class EvaluationContext
    {
        // One provider for the process, as the file manager's engine makes one when none is given: sessions kept in
        // memory, opened with the credentials of the connector that asks.
        private static readonly System.Lazy<IServerConnectionProvider> serverConnections = new System.Lazy<IServerConnectionProvider>(() =>
            new ServerConnectionProvider(new InMemoryPersistentSessionRepository(), NoPersistentAuthenticator.Instance, NoAutoSignInMigrationRepository.Instance));

        /// <summary>
        /// The connections to the server that a server connector's step opens (the dataset import and export).
        /// </summary>
        internal IServerConnectionProvider ServerConnections => serverConnections.Value;
    }
}

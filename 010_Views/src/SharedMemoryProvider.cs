public static class SharedMemoryProvider {
    /// <summary>
    /// Until configured, the no-op shared memory instance is used, so callers never get null.
    /// </summary>
    private static Morph.CSContracts.MutableStates.ISharedMemoryShim sharedMemory = Morph.CSContracts.MutableStates.NoSharedMemory.Instance;
    public static Morph.CSContracts.MutableStates.ISharedMemoryShim GetSharedMemory() {
        return sharedMemory;
    }
    private static void SetSharedMemory(Morph.CSContracts.MutableStates.ISharedMemoryShim value) {
        sharedMemory = value;
    }
    /// <summary>
    /// Only file and server repository providers are supported; any other provider throws and
    /// leaves the current shared memory unchanged.
    /// </summary>
    public static void ConfigureSharedMemory(Morph.DataDrivers.RepositoryProviders.RepositoryProviderBase provider) {
        if (provider is Morph.DataDrivers.RepositoryProviders.FileRepositoryProvider fileProvider) {
            // No repository file (loaded as no connectors): no file to keep the values in, the no-op shared memory.
            SetSharedMemory(string.IsNullOrEmpty(fileProvider.RepositoryFilePath)
                ? Morph.CSContracts.MutableStates.NoSharedMemory.Instance
                : new Morph.CSContracts.MutableStates.LocalSharedMemoryService(fileProvider.GetLocalMutableStateProvider()));
            return;
        }
        if (provider is Morph.DataDrivers.RepositoryProviders.ServerRepositoryProvider) {
            // The server service receives a factory rather than a connection, so each connection
            // is obtained with the currently selected space when needed.
            SetSharedMemory(new Morph.DataDrivers.SharedMemory.RemoteSharedMemoryService(OpenServerConnectionAsync));
            return;
        }
        throw new System.ArgumentOutOfRangeException(ResourceStrings.ResolveString(548412347));
    }
    private static async System.Threading.Tasks.Task<Morph.DataDrivers.MorphServer.IServerConnection> OpenServerConnectionAsync(System.Threading.CancellationToken cancellationToken) {
        return await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancellationToken);
    }
}

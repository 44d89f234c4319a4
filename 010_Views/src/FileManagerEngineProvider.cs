/*
 * Holds one process-wide file manager engine behind static members; until InitializeEngineAsync
 * builds it under a semaphore, GetEngine throws InvalidOperationException. InitializeAsync waits
 * for the first initialization attempt, whose signal is set in a finally block, so it also fires
 * when the build fails or is cancelled and GetEngine still throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.FileManager;
using Morph.Licensing;

public static class FileManagerEngineProvider
{
    private static bool _isInitialized;
    private static readonly SemaphoreSlim _initialized = new(1, 1);
    private static readonly TaskCompletionSource<bool> _initializationComplete = new();
    private static readonly IFileManagerEngineFactory _factory = new FileManagerEngineFactory();
    private static Func<FileManagerEngine> _getEngine = () => throw new InvalidOperationException("not initialized");

    public static IFileManagerEngine GetEngine() => _getEngine();

    public static async Task InitializeAsync()
    {
        await _initializationComplete.Task;
    }

    public static async Task InitializeEngineAsync(
        FileManagerEngine.ConnectorProvider connector, CancellationToken ct)
    {
        // This check fails fast without waiting; the repeat inside the semaphore catches a caller
        // that finished initializing while this one waited.
        if (_isInitialized) throw new InvalidOperationException("already initialized");
        await _initialized.WaitAsync(ct);
        try
        {
            FileManagerEngine? engine = null;
            if (_isInitialized) throw new InvalidOperationException("already initialized");
            engine = await _factory.BuildEngineAsync(connector,
                new FileManagerEngine.ServerLinkProvider(() => ServerLinkManager.GetSelectedServerLink()),
                Global.FileSessionPool,
                new ConfigurationRepository(),
                ServerConnections.GetConnectionProvider(),
                new LicenseFileManagerFilter(() => !LicenseManager.LicenseInfo.IsFreeVersion()),
                ct);
            // The delegate and flag change only after a successful build, so a failed build leaves
            // a retry possible.
            _getEngine = () => engine!;
            _isInitialized = true;
        }
        finally
        {
            _initialized.Release();
            _initializationComplete.TrySetResult(true);
        }
    }

    /// <summary>
    /// Blocks the calling thread until the save finishes; exceptions from the save surface here.
    /// </summary>
    public static void SaveLocations(CancellationToken ct) => 
        GetEngine().SaveLocationsAsync(ct).ConfigureAwait(false).GetAwaiter().GetResult();

}

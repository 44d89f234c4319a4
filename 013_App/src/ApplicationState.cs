using System;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.RepositoryProviders;
using System.Threading;

/// <summary>
/// Process-wide static state; dataConnectors starts as an empty collection, not null.
/// </summary>
internal static class ApplicationState
{
    private static Exception lastException;
    private static DateTime? lastExceptionTime;
    private static MutableStateProviderBase stateProvider;
    private static DataConnectorCollection dataConnectors = new DataConnectorCollection();

    public static Exception GetLastError() => lastException;

    public static MutableStateProviderBase GetStateProvider() => stateProvider;

    public static DataConnectorCollection GetDataConnectors() => dataConnectors;

    /// <summary>
    /// The time the shared connectors were loaded last (null when the last load failed), which the launcher window
    /// adds to its repository tooltip, as the older launcher showed its DateTimeLoaded there.
    /// </summary>
    public static DateTime? GetServerVersion() => timeLoaded;

    private static DateTime? timeLoaded;
    private static RepositoryProviderBase repositoryProvider;

    /// <summary>
    /// Loads the desktop's shared data connectors from the repository the launcher's link names (the older launcher's
    /// DataConnectorRepositoryManager.Initialize): the repository on the server of the desktop's selected link in the
    /// server mode, else the repository file, opened with the read password kept in the credential vault (as the
    /// desktop's DataConnectorRepositoryManager opens it); its mutable state provider goes with it. A failure leaves
    /// an empty collection and keeps the error (the first inner one of an aggregate) as the last error.
    /// </summary>
    public static void RefreshState()
    {
        // The previous provider is not disposed (as the older launcher left its providers): a run started before may
        // still use the state provider it handed out.
        lastException = null;
        repositoryProvider = null;
        stateProvider = null;
        try
        {
            if (AppState.GetServerLink().IsServerMode())
            {
                ServerLink serverLink = ConnectionRequest.GetServerConfiguration();
                if (serverLink == null)
                {
                    throw new Exception("Server Link is not configured.");
                }
                repositoryProvider = RepositoryProviderFactory.Create(serverLink.GetSpaceId(), ServerConnectionHolder.GetConnectionService());
            }
            else
            {
                repositoryProvider = RepositoryProviderFactory.Create(AppState.GetServerLink().GetLinkFilePath());
            }

            // The time is stamped before the load, and cleared again if the load fails.
            timeLoaded = DateTime.Now;
            string password = AppState.GetMorphEncryptionCertificate().LoadUserPassword(repositoryProvider.Identity);
            dataConnectors = repositoryProvider.GetDataConnectorCollectionDirect(password, CancellationToken.None);
            stateProvider = repositoryProvider.GetMutableStateProvider();
        }
        catch (Exception ex)
        {
            if (ex is AggregateException aggregate)
            {
                ex = aggregate.InnerExceptions[0];
            }
            lastException = new Exception("Cannot retrieve shared connectors from repository.", ex);
            timeLoaded = null;
            dataConnectors = new DataConnectorCollection();
        }
    }
}

using System;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;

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
}

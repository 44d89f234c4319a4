using System;
using System.Runtime.InteropServices;
using Morph.DataDrivers.Tableau.ExtractApi;

/// <summary>
/// .NET wrapper for TableauServer.dll.
/// </summary>
internal static class TableauNativeApi
{
    /// <summary>
    /// Each import returns a native result code; callers compare it with
    /// TableauResultCodes.Success.
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerConnectionCreate", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ConnectionCreate(out IntPtr ppConnection);

    /// <summary>
    /// Releases the handle from ConnectionCreate; it must not be used afterwards.
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerConnectionClose", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ConnectionClose(IntPtr pConnection);

    /// <summary>
    /// Sets proxy credentials (optional).
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerConnectionSetProxyCredentials", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetProxyCredentials(IntPtr pConnection, [MarshalAs(UnmanagedType.LPWStr)] string proxyUserName, [MarshalAs(UnmanagedType.LPWStr)] string proxyPassword);

    /// <summary>
    /// Autenticating and connecting to the Server.
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerConnectionConnect", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ConnectToServer(IntPtr pConnection, [MarshalAs(UnmanagedType.LPWStr)] string createServerURL,
            [MarshalAs(UnmanagedType.LPWStr)] string userName, [MarshalAs(UnmanagedType.LPWStr)] string password, [MarshalAs(UnmanagedType.LPWStr)] string personalAccessTokenValue);

    /// <summary>
    /// Publishes an extract and overwrites an existing data source on the server, if one exists.
    /// If there is no extract source on the server, this function creates a new one with the name specified in the extractSourceName attribute.
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerConnectionPublishExtract", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int PublishExtract(IntPtr pConnection, [MarshalAs(UnmanagedType.LPWStr)] string extractSourceName,
        [MarshalAs(UnmanagedType.LPWStr)] string projectName, [MarshalAs(UnmanagedType.LPWStr)] string filePath, bool overwriteIfExists);

    /// <summary>
    /// Signs out of the Server and invalidates the connection.
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerConnectionDisconnect", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int Disconnect(IntPtr pConnection);

    /// <summary>
    /// Library-wide initialisation, exposed through InitializeApi, which must run before any
    /// connection call.
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerAPIInitialize", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    static extern private int TabServerAPIInitialize_UnsafeNativeMethods();

    /// <summary>
    /// Paired with initialisation and exposed through CleanupApi, to be called after connections
    /// are closed.
    /// </summary>
    [DllImport("TableauServer.dll", EntryPoint = "TabServerAPICleanup", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    static extern private int TabServerAPICleanup_UnsafeNativeMethods();

    /// <summary>
    /// Forces TableauResultCodes to load before any native call on this class.
    /// </summary>
    static TableauNativeApi()
    {
        TableauResultCodes.GetErrorDetails();
    }

    /// <summary>
    /// Converts a failing result code into a TableauException carrying the native error details.
    /// </summary>
    public static void InitializeApi()
    {
        int ret = TabServerAPIInitialize_UnsafeNativeMethods();
        if (ret != TableauResultCodes.Success)
            throw new TableauException(NativeEnumMapper.NativeToResult(ret), TableauResultCodes.GetErrorDetails());
    }

    /// <summary>
    /// Same error mapping as InitializeApi.
    /// </summary>
    public static void CleanupApi()
    {
        int ret = TabServerAPICleanup_UnsafeNativeMethods();
        if (ret != TableauResultCodes.Success)
            throw new TableauException(NativeEnumMapper.NativeToResult(ret), TableauResultCodes.GetErrorDetails());
    }
}

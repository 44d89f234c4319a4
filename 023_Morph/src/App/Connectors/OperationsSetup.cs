using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.Operations;

namespace App.Connectors
{
    // The first-use setups that the operation classes of Operations.cs touch from their static
    // constructors. Their requirement lists are built beside them (CustomApiServerOperations.cs,
    // FilesOperations.cs, RemoteFilesOperations.cs, SpaceWebConnectorsOperations.cs), so each setup only
    // marks its lists as set.

    internal static class CustomApiServerSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int CustomApiServerInit;

        static CustomApiServerSetup()
        {
            CustomApiServerOperations.ConfigurationInitState = 1;
        }
    }

    internal static class FilesSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int FilesInit;

        static FilesSetup()
        {
            FilesOperations.FilesInitState = 10;
        }
    }

    internal static class RemoteFilesSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int RemoteFilesInit;

        static RemoteFilesSetup()
        {
            RemoteFilesOperations.RemoteFilesInitState = 1;
        }
    }

    internal static class SpaceWebConnectorsAuthorizationRegistrar
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int SpaceWebConnectorsRegistrationMarker;

        static SpaceWebConnectorsAuthorizationRegistrar()
        {
            SpaceWebConnectorsOperations.SpaceWebConnectorsInitState = 1;
        }
    }
}

using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    /// <summary>
    /// Fills the copy-to-clipboard requirement list of <see cref="SpaceSharedConnectorsOperations"/>.
    /// </summary>
    internal static class SharedConnectorSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int SharedConnectorInit;

        static SharedConnectorSetup()
        {
            SpaceSharedConnectorsOperations.CopyToClipboardConnectorRequirements = new IAuthorizationRequirement[]
            {
                new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.CopyToClipboardConnector)
            };
            SpaceSharedConnectorsOperations.SpaceConnectorInitLevel = 1;
        }
    }
}

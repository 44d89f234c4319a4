using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    /// <summary>
    /// Fills the shared connector requirement lists of <see cref="SpaceSharedConnectorsCrudOperations"/>
    /// in the order of their init levels, one shared connector requirement per list with the operation
    /// of the same name (as the lists beside them in SpaceSharedConnectorsCrudOperations.RequirementSets.cs are built).
    /// </summary>
    internal static class SharedConnectorCrudSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int SharedConnectorCrudInit;

        static SharedConnectorCrudSetup()
        {
            SpaceSharedConnectorsCrudOperations.ListConnectorsRequirements = Requirement(SharedConnectorOperationName.ListConnectors);
            SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel = 1;
            SpaceSharedConnectorsCrudOperations.CreateConnectorRequirements = Requirement(SharedConnectorOperationName.CreateConnector);
            SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel = 2;
            SpaceSharedConnectorsCrudOperations.DeleteConnectorRequirements = Requirement(SharedConnectorOperationName.DeleteConnector);
            SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel = 3;
            SpaceSharedConnectorsCrudOperations.UpdateConnectorRequirements = Requirement(SharedConnectorOperationName.UpdateConnector);
            SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel = 4;
            SpaceSharedConnectorsCrudOperations.ConfigureBaseSettingsRequirements = Requirement(SharedConnectorOperationName.ConfigureBaseSettings);
            SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel = 5;
            SpaceSharedConnectorsCrudOperations.AuthorizePerSpaceRequirements = Requirement(SharedConnectorOperationName.AuthorizePerSpace);
            SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel = 6;
            SpaceSharedConnectorsCrudOperations.AuthorizePerUserRequirements = Requirement(SharedConnectorOperationName.AuthorizePerUser);
            SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel = 7;
        }

        private static IAuthorizationRequirement[] Requirement(SharedConnectorOperationName operation) =>
            new IAuthorizationRequirement[] { new SpaceSharedConnectorAuthorizationRequirement(operation) };
    }
}

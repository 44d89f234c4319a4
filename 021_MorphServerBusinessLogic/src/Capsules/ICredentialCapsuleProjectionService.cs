/*
 * Returns the projected shared connectors of a space, either all of them or one by connector id.
 * Each query comes in two forms, one taking an initiator context and one taking an explicit
 * credential resolution scope.
 */
using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

public interface ICredentialCapsuleProjectionService
{
    ProjectedSharedConnectorCollection GetProjectedConnectors(IServerSpace space, InitiatorContext initiatorContext);

    ProjectedSharedConnectorCollection GetProjectedConnectors(IServerSpace space, CredentialResolutionScope resolutionScope);

    ProjectedSharedConnector GetProjectedConnector(IServerSpace space, Guid connectorId, InitiatorContext initiatorContext);

    ProjectedSharedConnector GetProjectedConnector(IServerSpace space, Guid connectorId, CredentialResolutionScope resolutionScope);
}

/*
 * Keeps capsules per space, connector and user account. Get and Upsert take the shared connector
 * and return a StoredCapsule, and Upsert also takes the typed capsule and its router. Deletes
 * remove one entry, all entries for a connector, or all entries for a user.
 */
using System;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

public interface ICredentialCapsuleStore
{
    StoredCapsule Get(IServerSpace space, DataConnectorBase sharedConnector, string userAccountId);

    StoredCapsule Upsert(IServerSpace space, DataConnectorBase sharedConnector, string userAccountId, object typedCapsule, IDataConnectorCapsuleRouter router);

    void Delete(IServerSpace space, Guid connectorId, string userAccountId);

    void DeleteAllForConnector(IServerSpace space, Guid connectorId);

    void DeleteAllForUser(IServerSpace space, string userAccountId);
}

/*
 * Keeps identity-provider credentials keyed by IdPId: it lists all of them, gets one, inserts or
 * updates one, and removes one.
 */
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP;

public interface IIdPCredentialsManager
{
    IIdPCredentials[] GetAllCredentials();
    IIdPCredentials GetCredentials(IdPId id);

    void UpsertCredentials(IIdPCredentials credentials);
    void RemoveCredentials(IdPId idPId);
}

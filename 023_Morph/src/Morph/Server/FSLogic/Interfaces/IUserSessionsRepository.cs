using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// User sessions repository
    /// </summary>
    public interface IUserSessionsRepository
{
  /// <summary>
  /// Return readback records results in a safe way, where records that failed to get redback safely will be errored
  /// </summary>
  FSharpResult<Morph.Server.FSLogic.Models.IdentitiesEntities.UserSessionEntity, Tuple<string, Exception>>[] ReadBulkSafe(int skip, int take);

  /// <summary>
  /// Deletes the user session
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.UserSessionEntity> Delete(Morph.Server.FSLogic.Models.UserSessionId userSessionId);

  /// <summary>
  /// Creates a new session
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserSessionEntity Create(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.CreateSessionDbCommand command);

  /// <summary>
  /// Renews an existing session
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserSessionEntity Renew(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.RenewSessionDbCommand command);

  /// <summary>
  /// Closes user session and returns it back
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.UserSessionEntity> Close(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.CloseSessionsDbCommand command);

  /// <summary>
  /// Performs subsequent operations:<para />
  /// 1) removes all expired sessions and returns their count<para />
  /// 2) removes all closed sessions and returns their count
  /// </summary>
  int Cleanup(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.CleanupSessionsDbCommand command);
}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Handles user session management
    /// </summary>
    public interface IUserSessionService
{
  /// <summary>
  /// Finds a session with the specified token
  /// </summary>
  bool TryFindSessionByToken(string token, out UserSessionBase session);

  /// <summary>
  /// Opens a user session
  /// </summary>
  /// <returns>Created new session with its token</returns>
  Tuple<UserSessionBase, string> OpenSession(OpenUserSessionRequest authResult);

  /// <summary>
  /// Closes sessions associated with a password protecte space
  /// </summary>
  void CloseSessionsForPasswordProtectedSpace(IServerSpace space, UserSessionCloseReason reason, InitiatorContext initiatorContext);

  /// <summary>
  /// Retrieves all active sessions
  /// </summary>
  IEnumerable<UserSessionBase> GetAllActive();

  /// <summary>
  /// Retrieves all active sessions for the specified user
  /// </summary>
  IEnumerable<UserSessionBase> GetAllActiveForUser(UserId userId);

  /// <summary>
  /// Returns number of all active sessions for the specified identity provider
  /// </summary>
  int CountActiveByIdPId(IdPId idPId);

  /// <summary>
  /// Close sessions by session id
  /// </summary>
  void CloseBySessionId(InitiatorContext initiatorContext, UserSessionId sessionId, UserSessionCloseReason reason);

  /// <summary>
  /// Close sessions by identity provider
  /// </summary>
  void CloseByIdPId(InitiatorContext initiatorContext, IdPId idPId, UserSessionCloseReason reason);

  /// <summary>
  /// Close sessions of the user
  /// </summary>
  void CloseByUserId(InitiatorContext initiatorContext, UserId userId, UserSessionCloseReason reason);

  /// <summary>
  /// Close sessions of the user by scope
  /// </summary>
  void CloseByUserIdAndScope(InitiatorContext initiatorContext, UserId userId, SignInScope scope, UserSessionCloseReason reason);

  /// <summary>
  /// Close sessions of the user by identity provider
  /// </summary>
  void CloseByUserIdAndIdPId(InitiatorContext initiatorContext, UserId userId, IdPId idp, UserSessionCloseReason reason);

  /// <summary>
  /// Register a session in the session service
  /// </summary>
  void RestoreSession(UserPersistableSession session);

  /// <summary>
  /// Schedule session clean up job
  /// </summary>
  void ScheduleCleanup();
}
}

using System;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

/// <summary>
/// Описание ошибки, произошедшей при входе в систему
/// по технологии Basic аутентификацией.
/// </summary>
public class AuthenticationError 
{
  /// <summary>
  /// Внутренняя причина ошибки.
  /// </summary>
  public string ReasonInternal { get; }

  public AuthenticationError(string reasonInternal)
  {
    // Null is rejected, but an empty reason string is accepted.
    ReasonInternal = reasonInternal ?? throw new ArgumentNullException(nameof(reasonInternal));
  }
}

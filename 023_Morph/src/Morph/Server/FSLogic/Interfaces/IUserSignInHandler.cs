using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Sign in handler, responsible for handling sign in requests of specific type
    /// </summary>
    public interface IUserSignInHandler
{
  /// <summary>
  /// Authenticate given request and return sign in handler context
  /// </summary>
  Task<UserSignInHandlerResult> Authenticate(SignInRequestBase signInRequestBase, SignInContext signInContext, CancellationToken cancellationToken);

  /// <summary>
  /// Order of sign in handler, for better sorting purposes
  /// </summary>
  int Order { get; }

  /// <summary>
  /// Gets type of sign in requests this handler handles
  /// </summary>
  Type KnownMessageType { get; }

  /// <summary>
  /// Gets identity provider type of the handler
  /// </summary>
  IdPType IdProviderType { get; }
}
}

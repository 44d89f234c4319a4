using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// User sign in service, responsible for signing users in
    /// </summary>
    public interface IUserSignInService
{
  /// <summary>
  /// Signs in user with the provided sign in request
  /// </summary>
  Task<UserSignInResult> SignInAsync(SignInRequestBase signInRequest, SignInContext signInContext, CancellationToken cancellationToken);
}
}

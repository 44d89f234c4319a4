using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Service that provides data for initiators (and server-generated operations) that need to authenticate within a space.
/// </summary>
public interface IEvaluatedUserIdentitiesService
{
    /// <summary>
    /// Must complete before TryGet returns system identities.
    /// </summary>
    Task InitAsync();
    /// <summary>
    /// Rebuilds the cached identities of system users.
    /// </summary>
    Task RebuildSystemUsersAsync();
    /// <summary>
    /// Returns none when no identity is known for the user.
    /// </summary>
    FSharpOption<EvaluatedUserIdentity> TryGet(UserId userId);
}

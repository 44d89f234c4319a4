/*
 * Identity-management error for a user that can't be deleted; the caller supplies the message.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class UserCantBeDeletedException : IdentityManagementException
{
    public UserCantBeDeletedException(string message) : base(message)
    { }

    /// <summary>
    /// Falls back to a default message when the caller gives none.
    /// </summary>
    public UserCantBeDeletedException() : this("User can't be deleted")
    { }
}

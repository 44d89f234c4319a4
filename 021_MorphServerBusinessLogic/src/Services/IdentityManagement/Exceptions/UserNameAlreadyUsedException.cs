using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

/// <summary>
/// Raised when a user name is taken by another account or reserved for a service user; the text comes from
/// the caller.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class UserNameAlreadyUsedException : IdentityManagementException
{
    public UserNameAlreadyUsedException(string message) : base(message)
    { }
}

using System.Diagnostics.CodeAnalysis;
namespace Morph.Server.FSLogic.IdentityManagement.Exceptions;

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

/*
 * Identity-management error for a user account in the wrong state; called without arguments, it
 * uses a default message.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class WrongUserAccountStateException : IdentityManagementException
{
    public WrongUserAccountStateException(string message) : base(message)
    { }

    public WrongUserAccountStateException() : this("User has a wrong state")
    { }
}

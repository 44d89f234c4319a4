/*
 * Identity-management error for an invalid user name value, carrying the caller's message.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class WrongUserNameValue : IdentityManagementException
{
    public WrongUserNameValue(string message) : base(message)
    { }
}

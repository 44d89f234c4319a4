/*
 * Identity-management error with a fixed message, for a new password that matches one used
 * recently.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class PasswordAlreadyUsedException : IdentityManagementException
{
    public PasswordAlreadyUsedException() : base("A password that is being set was already used recently") { }
}

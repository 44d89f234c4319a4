/*
 * A sealed identity-management exception that passes its message to the base exception and adds no
 * state of its own.
 */
namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdPNotConfigured : Morph.Server.FSLogic.IdentityManagement.Exceptions.IdentityManagementException
    {

        public IdPNotConfigured(string message) : base(message)
        {
        }
    }
}

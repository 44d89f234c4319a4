using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;


namespace App.Connectors
{
    internal static class AuthorizationHelpers
    {
        /// <summary>
        /// Throws an <see cref="OperationNotAuthorizedException"/> when the authorization result is a failure.
        /// </summary>
        internal static void ThrowIfNotAuthorized(string message, AuthorizationResult result)
        {
            // A success result passes through without any effect; only a Failure throws, carrying
            // its listed reasons along with the message.
            if (result is AuthorizationResult.Failure failure)
            {
                throw new OperationNotAuthorizedException(message, failure.item);
            }

        }
    }
}

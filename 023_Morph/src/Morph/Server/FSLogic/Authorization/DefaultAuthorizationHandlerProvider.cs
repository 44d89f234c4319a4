using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Authorization
{
    /// <summary>
    /// Gives every authorization handler the server registers, whatever the context (as the authorization
    /// service runs them all and lets each decide whether it applies).
    /// </summary>
    public sealed class DefaultAuthorizationHandlerProvider : IAuthorizationHandlerProvider
    {
        private readonly IAuthorizationHandler[] handlers;

        public DefaultAuthorizationHandlerProvider(IEnumerable<IAuthorizationHandler> handlers)
        {
            this.handlers = handlers.ToArray();
        }

        public Task<IAuthorizationHandler[]> GetHandlersAsync(AuthorizationHandlerContext context) => Task.FromResult(this.handlers);
    }
}

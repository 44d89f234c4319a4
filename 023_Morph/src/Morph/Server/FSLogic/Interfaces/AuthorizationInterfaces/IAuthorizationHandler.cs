/*
 * Declares one asynchronous authorization step: a handler receives a context and returns its
 * result as a task.
 */
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IAuthorizationHandler
{
    Task<AuthorizationHandlerResult> HandleAsync(AuthorizationHandlerContext context);
}

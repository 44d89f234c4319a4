/*
 * Supplies the handlers to run for a given authorization context, as an array fetched
 * asynchronously.
 */
using System.Threading.Tasks;
using Ply;
using Morph.Engine;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IAuthorizationHandlerProvider
{
    Task<IAuthorizationHandler[]> GetHandlersAsync(AuthorizationHandlerContext context);
}

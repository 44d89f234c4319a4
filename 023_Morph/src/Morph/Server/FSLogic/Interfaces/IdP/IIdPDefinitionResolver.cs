/*
 * Resolves an IdP id to its definition, either wrapped in an F# option or as a plain definition
 * from GetDefinitionOrFallbackValue.
 */
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IIdPDefinitionResolver
{
    IdPIdDefinition GetDefinitionOrFallbackValue(IdPId idPId);
    FSharpOption<IdPIdDefinition> GetDefinition(IdPId idPId);
}

/*
 * Marks a type that names its space by a string identifier, read through SpaceId.
 */
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IHasServerSpaceNameOrSpaceId
    {
        string SpaceId { get; }
    }
}

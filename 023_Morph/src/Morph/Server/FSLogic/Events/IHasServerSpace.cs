/*
 * Marks a type that is tied to a server space, exposed as an IServerSpace through Space.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IHasServerSpace
    {
        IServerSpace Space { get; }
    }
}

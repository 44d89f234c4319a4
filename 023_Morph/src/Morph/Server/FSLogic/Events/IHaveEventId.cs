/*
 * Lets a type expose a long event id and have that id assigned from outside through SetEventId.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IHaveEventId
    {
        long EventId { get; }

        void SetEventId(long id);
    }
}

/*
 * Marks a type that may carry project details; ProjectDetails is an F# option, None when there are
 * none.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IHasProjectDetails
    {
        FSharpOption<ProjectDetails> ProjectDetails { get; }
    }
}

using System;
using Microsoft.FSharp.Core;

/// <summary>
/// An item of a run's execution graph: a step that runs an action and then its children
/// (<see cref="ExecutionStep"/>), or a reference to a step (<see cref="ActionRef"/>). Callers tell
/// the two apart by type.
/// </summary>
[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
internal abstract class ActionItem
{
}

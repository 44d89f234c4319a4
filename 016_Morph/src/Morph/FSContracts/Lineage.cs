using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// What an action did to a column: created it, modified it, or left it alone. The lineage walk
    /// stops at the action that created the column and records the ones that modified it.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public enum Lineage
    {
        Unaffected = 0,
        Created = 1,
        Modified = 2,
        // The names the workspace table highlights columns by: added (created by the action) and overwritten
        // (modified by it)
        Added = Created,
        Overwritten = Modified,
    }
}

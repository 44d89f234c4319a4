using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>The base of the column builders: what was added so far, as a field.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class ProtoColumnBase
    {
        public abstract Field ToField();
    }
}

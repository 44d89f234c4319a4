using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Goodies
{
    /// <summary>
    /// One random source for the whole process (sampling, random pivots), safe to use from several
    /// threads.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class SharedRandom
    {
        public static Random Instance => Random.Shared;
    }
}

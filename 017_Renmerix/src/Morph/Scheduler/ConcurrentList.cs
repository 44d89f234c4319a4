/*
 * Holds the shared state of a generic enumerable list: a lock object and a backing List<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class ConcurrentList<T> : IEnumerable<T>
    {
        internal object _lock = new object();
        internal List<T> _storage = new List<T>();
    }
}

/*
 * Wraps one shared-memory shim in an immutable, serializable record that a run session carries as
 * its environment. The shim is set once in the constructor and read back through SharedMemory.
 * Equality and hashing look only at the shim, so two instances holding equal shims are equal and
 * hash alike.
 */
using System;
using System.Collections.Generic;

namespace Morph.Engine
{
    /// <summary>
    /// Provides global variables that are local to the current run session
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [Microsoft.FSharp.Core.RequireQualifiedAccessAttribute]
    [global::System.Serializable]
    public sealed class RunEnv : global::System.IEquatable<RunEnv>, global::System.Collections.IStructuralEquatable
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Morph.CSContracts.MutableStates.ISharedMemoryShim sharedMemoryShim;
        public RunEnv(Morph.CSContracts.MutableStates.ISharedMemoryShim sharedMemory)
        {
            // The reference is stored as given, and a null shim is not rejected here.
            sharedMemoryShim = sharedMemory;
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public Morph.CSContracts.MutableStates.ISharedMemoryShim SharedMemory
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return sharedMemoryShim; }
        }
        public override string ToString()
        {
            // Formats the record with F# printf, using a format string fetched by key from
            // StringLookup, and applies it to this instance.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<RunEnv, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<RunEnv, string>, global::Microsoft.FSharp.Core.Unit, string, string, RunEnv>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this == null) { return 0; }
            else
            {
                int acc = 0;
                // With acc starting at 0 the shift terms add nothing, so the result is the
                // constant plus the shim's hash under comp. For example, a shim hash of 10 gives
                // -1640531517.
                acc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.CSContracts.MutableStates.ISharedMemoryShim>(comp, sharedMemoryShim) + ((acc <<
                  6) + (acc >> 2)));
                return acc;
            }
        }
        public sealed override int GetHashCode()
        {
            // Hashes with the F# generic equality comparer, the same one a caller would pass to
            // the comparer overloads.
            return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(RunEnv obj, global::System.Collections.IEqualityComparer comp)
        {
            // A null argument yields false. Otherwise only the shims are compared, through the
            // supplied comparer.
            if (this == null) { return obj == null; }
            else if (obj != null) { return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.CSContracts.MutableStates.ISharedMemoryShim>(comp, sharedMemoryShim, obj.sharedMemoryShim); }
            else { return false; }
        }
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            // Any argument that is not a RunEnv, including null, is unequal.
            var tmp = (obj as RunEnv);
            if (tmp != null) { return Equals(tmp, comp); }
            else { return false; }
        }
        public bool Equals(RunEnv obj)
        {
            if (this == null) { return obj == null; }
            else if (obj != null)
            {
                // Compares the two shims with F# generic equality and takes no caller comparer.
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.CSContracts.MutableStates.ISharedMemoryShim>(sharedMemoryShim, obj.sharedMemoryShim);
            }
            else { return false; }
        }
        public sealed override bool Equals(object obj)
        {
            var tmp = (obj as RunEnv);
            if (tmp != null) { return Equals(tmp); }
            else { return false; }
        }
    }
}

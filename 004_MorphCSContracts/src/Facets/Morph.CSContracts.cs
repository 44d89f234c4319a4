/*
 * Builds facet option state from a field proxy, and defines an immutable three-value tuple. The
 * VerboseFacetOptions constructor stores the proxy, allocates two 13-slot index arrays, sets
 * defaults, applies the proxy's options, then snapshots the start indices. Triple compares, hashes
 * and prints by its components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Morph.DataServices.Aux;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Macros;

namespace Morph.CSContracts.Facets
{
    internal sealed partial class VerboseFacetOptions : FacetOptionsTransitional
    {
        private ProfilerFacetOptions AlphaAlphaNumericOptions;
        private ProfilerFacetOptions AlphaNumericOptions;
        private DyadicFacetOption[] SetOptions;
        private int[] SetOptionsFrom;
        private int[] SetOptionsFromHalt;
        private BitSet SetOptionsNextToDo;
        protected IFacetFieldProxy MetaData;
        protected BitSet overriddenDefaultOptions;
        internal VerboseFacetOptions(Facets.IFacetFieldProxy metaData)
        {
            MetaData = metaData;
            // SetOptionsFromHalt must be at least this long, since the copy below fills it from
            // SetOptionsFrom.
            SetOptionsFrom = new int[13];
            SetOptionsFromHalt = new int[13];
            overriddenDefaultOptions = null;
            // Defaults come first, so options read from the proxy are applied after them.
            this.SetUpDefaultOptions(System.Threading.CancellationToken.None);
            SetFacetOptions(metaData, SetOptionsFrom, SetOptions, System.Threading.CancellationToken.None);
            // Keeps a separate copy of the start indices as they stand right after setup.
            System.MemoryExtensions.AsSpan<int>(SetOptionsFrom).CopyTo(System.MemoryExtensions.AsSpan<int>(SetOptionsFromHalt));
        }
        /// <summary>
        /// Shared instance, built once from the missing-field proxy.
        /// </summary>
        public static VerboseFacetOptions MissingFields = new VerboseFacetOptions(NullFieldProxy.MissingField);
    }
}

namespace Morph.CSContracts.Macros
{
    internal sealed class Triple<T0, T1, T2>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 third;
        [DebuggerHidden]
        public Triple(T0 a, T1 b, T2 c)
        {
            this.first = a;
            this.second = b;
            this.third = c;
        }
        public T0 GetFirst() => first;
        public T1 GetSecond() => second;
        public T2 GetThird() => third;
        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            Triple<T0, T1, T2> other = obj as Triple<T0, T1, T2>;
            // The same reference matches at once. Otherwise obj must be a Triple with the same
            // type arguments whose components are each equal under the default comparer. A null or
            // other-typed argument gives false.
            return (object)this == (object)other ||
                (other != null &&
                EqualityComparer<T0>.Default.Equals(first, other.first) &&
                EqualityComparer<T1>.Default.Equals(second, other.second) &&
                EqualityComparer<T2>.Default.Equals(third, other.third));
        }
        [DebuggerHidden]
        public override int GetHashCode() => (((1586837038 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(second)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(third);
        [DebuggerHidden]
        public override string ToString() => string.Format((IFormatProvider)null, StringTable.Get(14764152), first?.ToString(), second?.ToString(), third?.ToString());
    }
}

/*
 * Indexes row indices by a precomputed row hash so rows can be looked up by hash and then
 * confirmed with a caller's predicate. Add fills the buckets. FindAll, Find and Exists read only
 * the bucket for the given hash and apply equalityFun to its row indices, since equal hashes do
 * not prove equal rows.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using static Microsoft.FSharp.Core.ByRefKinds;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Core.Operators;
using static Microsoft.FSharp.Core.OptimizedClosures;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.Unit;
using Microsoft.FSharp.Collections;
using static Microsoft.FSharp.Collections.ListModule;
using static Microsoft.FSharp.Collections.SeqModule;

namespace Morph.FSContracts
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    public partial class RowHash
    {
        /// <summary>
        /// Maps each hash to the row indices added under it, in the order Add was called.
        /// </summary>
        internal global::System.Collections.Generic.Dictionary<int, List<int>> dictionary;
        
        
        /// <summary>
        /// Appends rowIndex to its hash's bucket, creating the bucket on first use; adding the same
        /// index twice stores it twice.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public void Add(int rowHash, int rowIndex)
        {
            List<int> found = null;
            if (dictionary.TryGetValue(rowHash, out found))
            {
                List<int> value = found;
                value.Add(rowIndex);
            }
            else
            {
                List<int> list_3 = new List<int>();
                list_3.Add(rowIndex);
                dictionary[rowHash] = list_3;
            }
        }
        
        /// <summary>
        /// Returns every index in the bucket that passes equalityFun, in bucket order; an unknown
        /// hash gives an empty array.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public int[] FindAll(FSharpFunc<int, bool> equalityFun, int rowHash)
        {
            List<int> found = null;
            if (dictionary.TryGetValue(rowHash, out found))
            {
                List<int> collection = found;
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<int>(global::Microsoft.FSharp.Collections.SeqModule.Filter<int>(equalityFun, collection));
            }
            else
            {
                return new int[0];
            }
        }
        
        /// <summary>
        /// Returns the first passing index as Some, or None (null) when the hash is unknown or no
        /// index passes.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public FSharpOption<int> Find(FSharpFunc<int, bool> equalityFun, int rowHash)
        {
            List<int> found = null;
            if (dictionary.TryGetValue(rowHash, out found))
            {
                List<int> collection = found;
                return global::Microsoft.FSharp.Collections.SeqModule.TryFind<int>(equalityFun, collection);
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// False when the hash is unknown; otherwise it stops at the first index that passes.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public bool Exists(FSharpFunc<int, bool> equalityFun, int rowHash)
        {
            List<int> found = null;
            if (dictionary.TryGetValue(rowHash, out found))
            {
                List<int> collection = found;
                return global::Microsoft.FSharp.Collections.SeqModule.Exists<int>(equalityFun, collection);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Exposes the live dictionary itself, so changes made through it are seen by Add and the
        /// lookups.
        /// </summary>
        public Dictionary<int, List<int>> HashArray => dictionary;
    }
}

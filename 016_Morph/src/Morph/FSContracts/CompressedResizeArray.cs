/*
 * Builds an int column vector by collecting values in a List<int>. Add, Capacity, the indexer and
 * GetCount forward straight to that list, and ToColumnVector wraps a copy of its items in an
 * ArrayColumnVector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CompressedResizeArray : IColumnVectorBuilder
    {
        internal List<int> array;
        void IColumnVectorBuilder.Add(int value)
        {
            array.Add(value);
        }

        int IColumnVectorBuilder.Capacity
        {
            get => array.Capacity;
            set => array.Capacity = value;
        }


        int IColumnVectorBuilder.this[int index]
        {
            get => array[index];
        }

        int IColumnVectorBuilder.GetCount()
        {
            return array.Count;
        }

        /// <summary>
        /// ToArray copies the current items, so later Adds do not reach the returned vector.
        /// </summary>
        IColumnVector IColumnVectorBuilder.ToColumnVector()
        {
            return new ArrayColumnVector(array.ToArray());
        }
    }
}

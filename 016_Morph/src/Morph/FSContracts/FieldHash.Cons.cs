using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    public partial class FieldHash
    {
        /// <summary>A table of size empty buckets; size 0 makes an index that holds nothing.</summary>
        public FieldHash(int size)
        {
            this.size = size;
            table = new FSharpList<int>[size];
            for (int i = 0; i < size; i++)
            {
                table[i] = FSharpList<int>.Empty;
            }
        }
    }
}

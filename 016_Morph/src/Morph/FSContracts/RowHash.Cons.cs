using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    public partial class RowHash
    {
        public RowHash()
        {
            dictionary = new Dictionary<int, List<int>>();
        }

        /// <summary>capacity presizes the dictionary; it still grows beyond it.</summary>
        public RowHash(FSharpOption<int> capacity)
        {
            dictionary = capacity != null && capacity.Value > 0
                ? new Dictionary<int, List<int>>(capacity.Value)
                : new Dictionary<int, List<int>>();
        }
    }
}

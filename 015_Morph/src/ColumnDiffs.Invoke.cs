// The Invoke body of the closure declared in ColumnDiffs.cs.
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux.Containers;

static partial class ColumnDiffs
{
    partial class SpecializedComparer<T0>
    {
        /// <summary>
        /// The comparison the factory stands for, at label type T0: compares one profile value of both
        /// sides and adds numMsg or textMsg as PrependBoundCase decides.
        /// </summary>
        public override global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>> Invoke(FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> prop, T0 numMsg, T0 textMsg, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>> res) {
            return ColumnDiffs.PrependBoundCase<T0>(LeftProfile, RightProfile, Name, prop, numMsg, textMsg, res);
        }
    }
}

// The Invoke body of the closure declared in RepeatIndexing.cs.
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;

static partial class RepeatIndexing
{
    partial class DecimalPredicate
    {
        /// <summary>
        /// True for a whole number: a repeat count has no fractional part.
        /// </summary>
        public override bool Invoke(decimal value)
        {
            return decimal.Truncate(value) == value;
        }

    }
}

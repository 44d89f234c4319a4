// The Invoke body of the closure declared in ColumnRanking.cs.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using RankingType = Morph.CSContracts.RankingType;
using RunningTotalAction = Morph.CSContracts.Actions.RunningTotalAction;
using ActionBase = Morph.CSContracts.Actions.ActionBase;

static partial class ColumnRanking
{
    partial class DecimalSumClosure
    {
        /// <summary>
        /// Adds the numeric cells of the rows; other cells leave the sum as it is, so a group without a
        /// number gives no sum.
        /// </summary>
        public override Nullable<decimal> Invoke(Nullable<decimal> sum, int row){
        Cell cell=TargetField[row];
        if(cell.IsNumber){
        decimal value=((Cell.Number)cell).Item;
        return sum.HasValue?new Nullable<decimal>(sum.Value+value):new Nullable<decimal>(value);}
        return sum;
        }
    }
}

/*
 * Orders two AggregationMode values, first by which union case each is, then by that case's fields
 * in a fixed order. Count values differ only by IsDistinct. Concatenate values compare Separator,
 * then IsDistinct, then IgnoreEmpty, stopping at the first nonzero result. Any other case with the
 * same tag compares equal. The two overloads match except for which comparer orders the optional
 * separator.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using AggregationMode = Morph.FSContracts.AggregationTypes.AggregationMode;

internal static class AggregationComparers
{
    internal static int Compare(AggregationMode obj1, AggregationMode obj2, Unit unitVar)
    {
        int unionTagCompareInt32;
        // Only the sign of the result matters: tags 0 and 2 give -2, so the first value sorts
        // earlier.
        unionTagCompareInt32 = obj1._tag - obj2._tag;
        if (0 != unionTagCompareInt32)
        {
            return unionTagCompareInt32;
        }

        if (obj1 is AggregationMode.Count)
        {
            AggregationMode.Count casted_obj1 = (AggregationMode.Count)obj1;
            // Equal tags were established above, so obj2 is taken to be the same case as obj1.
            AggregationMode.Count local_obj2 = (AggregationMode.Count)obj2;
            // Boolean ordering puts false before true, so a non-distinct count sorts first.
            return casted_obj1.IsDistinct.CompareTo(local_obj2.IsDistinct);
        }
        else if (obj1 is AggregationMode.Concatenate)
        {
            AggregationMode.Concatenate casted_obj1 = (AggregationMode.Concatenate)obj1;
            AggregationMode.Concatenate local_obj2 = (AggregationMode.Concatenate)obj2;
            int separatorComparison;
            // The F# generic comparer orders the options, so None sorts before any Some separator.
            separatorComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, casted_obj1.Separator, local_obj2.Separator);
            if (0 != separatorComparison)
            {
                return separatorComparison;
            }

            int distinctComparison;
            distinctComparison = casted_obj1.IsDistinct.CompareTo(local_obj2.IsDistinct);
            if (0 != distinctComparison)
            {
                return distinctComparison;
            }

            // Reached only when both separator and distinctness tie.
            return casted_obj1.IgnoreEmpty.CompareTo(local_obj2.IgnoreEmpty);
        }
        else
        {
            return 0;
        }
    }

    internal static int Compare(System.Collections.IComparer comp, AggregationMode obj1, AggregationMode obj2, Unit unitVar)
    {
        int unionTagCompareInt32;
        unionTagCompareInt32 = obj1._tag - obj2._tag;
        if (0 != unionTagCompareInt32)
        {
            return unionTagCompareInt32;
        }

        if (obj1 is AggregationMode.Count)
        {
            AggregationMode.Count casted_obj1 = (AggregationMode.Count)obj1;
            AggregationMode.Count local_obj2 = (AggregationMode.Count)obj2;
            return casted_obj1.IsDistinct.CompareTo(local_obj2.IsDistinct);
        }
        else if (obj1 is AggregationMode.Concatenate)
        {
            AggregationMode.Concatenate casted_obj1 = (AggregationMode.Concatenate)obj1;
            AggregationMode.Concatenate local_obj2 = (AggregationMode.Concatenate)obj2;
            int separatorComparison;
            // Same as the other overload, except that the caller's comparer orders the separator
            // strings.
            separatorComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, casted_obj1.Separator, local_obj2.Separator);
            if (0 != separatorComparison)
            {
                return separatorComparison;
            }

            int distinctComparison;
            distinctComparison = casted_obj1.IsDistinct.CompareTo(local_obj2.IsDistinct);
            if (0 != distinctComparison)
            {
                return distinctComparison;
            }

            return casted_obj1.IgnoreEmpty.CompareTo(local_obj2.IgnoreEmpty);
        }
        else
        {
            // With equal tags, the remaining cases are treated as identical.
            return 0;
        }
    }
}

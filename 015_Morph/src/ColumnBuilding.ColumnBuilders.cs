/*
 * Gives ColumnBuilders structural value equality: the typed Equals compares the seven column
 * members pairwise with F# generic equality in ER mode and stops at the first mismatch, and the
 * object overload casts its argument and delegates to it.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

internal static partial class ColumnBuilding
{
    internal sealed partial class ColumnBuilders : IEquatable<ColumnBuilders>, IStructuralEquatable
    {
        public bool Equals(ColumnBuilders other)
        {
            if (other == null)
                return false;

            // ER mode treats NaN as equal to NaN, so builders holding NaN values can still compare
            // equal.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(FirstColumn, other.FirstColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(SecondColumn, other.SecondColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ThirdColumn, other.ThirdColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(FourthColumn, other.FourthColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(FifthColumn, other.FifthColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(SixthColumn, other.SixthColumn)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(SeventhColumn, other.SeventhColumn);
        }

        public sealed override bool Equals(object obj)
        {
            var other = obj as ColumnBuilders;
            // Anything that is not a ColumnBuilders, including null, gives false without reaching
            // the column comparisons.
            return other != null && Equals(other);
        }
    }
}

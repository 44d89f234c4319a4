/*
 * Holds a field index, a vocabulary length and an array of selected indices, and gives them value
 * semantics for both C# and F# callers. Equality, hashing and ordering all use these same three
 * values, and the array is compared element by element through F# generic equality and comparison.
 * Ordering goes by field index, then vocabulary length, then the index arrays. A null other always
 * makes this instance compare greater.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
    [Serializable]
    public sealed class VocabIndexSelection :
        IEquatable<VocabIndexSelection>,
        IStructuralEquatable,
        IComparable<VocabIndexSelection>,
        IComparable,
        IStructuralComparable
    {
        internal int fieldIndex;
        internal int vocabLength;
        /// <summary>
        /// The constructor keeps the caller's array itself rather than a copy, so later changes to
        /// that array alter equality, ordering and the hash.
        /// </summary>
        internal int[] selectedIndices;

        public VocabIndexSelection(int fieldIdx, int vocabLen, int[] selectedIndices)
        {
            this.fieldIndex = fieldIdx;
            this.vocabLength = vocabLen;
            this.selectedIndices = selectedIndices;
        }

        public int FieldIdx
        {
            get { return fieldIndex; }
        }

        public int VocabLen
        {
            get { return vocabLength; }
        }

        public int[] SelectedIndices
        {
            get { return selectedIndices; }
        }

        public override string ToString()
        {
            // Renders the instance as [field; length; indices], with each value in F# %A form.
            var format = new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int[], string>>>, Unit, string, string>(
                "[%A; %A; %A]");
            return FSharpFunc<int, int>.InvokeFast<int[], string>(
                ExtraTopLevelOperators.PrintFormatToString(format),
                FieldIdx, VocabLen, SelectedIndices);
        }

        public int CompareTo(VocabIndexSelection obj)
        {
            if (obj == null)
                return 1;

            int c = fieldIndex.CompareTo(obj.fieldIndex);
            if (c != 0)
                return c;

            c = vocabLength.CompareTo(obj.vocabLength);
            if (c != 0)
                return c;

            // Reached only when both scalar fields tie; GenericComparer compares the arrays by
            // their contents, not by reference.
            return LanguagePrimitives.GenericComparisonWithComparer(
                LanguagePrimitives.GenericComparer, selectedIndices, obj.selectedIndices);
        }

        public int CompareTo(object obj)
        {
            // A null argument casts to null and yields 1, while an object of another type makes
            // the cast throw InvalidCastException.
            return CompareTo((VocabIndexSelection)obj);
        }

        /// <summary>
        /// Follows the same order as the typed CompareTo, but compares the arrays with the given
        /// comparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            VocabIndexSelection other = (VocabIndexSelection)obj;
            if (other == null)
                return 1;

            int c = fieldIndex.CompareTo(other.fieldIndex);
            if (c != 0)
                return c;

            c = vocabLength.CompareTo(other.vocabLength);
            if (c != 0)
                return c;

            return LanguagePrimitives.GenericComparisonWithComparer(comp, selectedIndices, other.selectedIndices);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // Folds selectedIndices, then vocabLength, then fieldIndex into the running hash. Each
            // step adds the component and shifted copies of the previous hash to a fixed constant,
            // so equal instances feed in equal parts and hash alike.
            hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, selectedIndices) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (vocabLength + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (fieldIndex + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(VocabIndexSelection obj, IEqualityComparer comp)
        {
            if (obj == null)
                return false;
            if (fieldIndex != obj.fieldIndex)
                return false;
            if (vocabLength != obj.vocabLength)
                return false;
            // The arrays are compared with the supplied comparer, which keeps this overload in
            // step with GetHashCode(IEqualityComparer).
            return LanguagePrimitives.GenericEqualityWithComparer(comp, selectedIndices, obj.selectedIndices);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            VocabIndexSelection other = obj as VocabIndexSelection;
            if (other != null)
                return Equals(other, comp);
            return false;
        }

        public bool Equals(VocabIndexSelection obj)
        {
            if (obj == null)
                return false;
            if (fieldIndex != obj.fieldIndex)
                return false;
            if (vocabLength != obj.vocabLength)
                return false;
            // ER equality compares the arrays element by element, so two separate arrays with the
            // same contents make the instances equal.
            return LanguagePrimitives.GenericEqualityER(selectedIndices, obj.selectedIndices);
        }

        public override bool Equals(object obj)
        {
            VocabIndexSelection other = obj as VocabIndexSelection;
            if (other != null)
                return Equals(other);
            return false;
        }
    }
}

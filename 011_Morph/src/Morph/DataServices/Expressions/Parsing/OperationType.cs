/*
 * Represents an operation as one of two cases: a function named by a string, or an operator
 * wrapping an Operator value. Callers create instances through the two static factories. Ordering,
 * equality and hashing first split on the case through Tag, then defer to the wrapped item.
 * ToString and the debugger display text come from F# printf formatting with format strings
 * supplied by FormatStringSource. Nested debug-view classes give the debugger a proxy for each
 * case.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Library;

namespace Morph.DataServices.Expressions.Parsing
{
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class OperationType : IEquatable<OperationType>, IStructuralEquatable, IComparable<OperationType>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Base added to every result of GetHashCode(IEqualityComparer), for both cases.
        /// </summary>
        private const int HashOffset = -1640531527;

        /// <summary>
        /// Only code in this assembly can derive from this class. The casts below treat any
        /// instance that is not a FunctionType as an OperatorType.
        /// </summary>
        internal OperationType()
        {
        }

        public static OperationType NewFunctionType(string item)
        {
            return new FunctionType(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsFunctionType
        {
            get { return this is FunctionType; }
        }

        public static OperationType NewOperatorType(Operator item)
        {
            return new OperatorType(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsOperatorType
        {
            get { return this is OperatorType; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            // Returns 0 for a FunctionType and 1 otherwise. CompareTo subtracts these values, so
            // any function sorts before any operator.
            get { return this is OperatorType ? 1 : 0; }
        }

        /// <summary>
        /// Called by the DebuggerDisplay attributes on this class and both cases.
        /// </summary>
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<OperationType, string>, Unit, string, string, string>(FormatStringSource.awh(-1288353684)))
                .Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<OperationType, string>, Unit, string, string, OperationType>(FormatStringSource.awh(-1288353767)))
                .Invoke(this);
        }

        public int CompareTo(OperationType obj)
        {
            // Delegates to the comparer overload, passing F#'s generic comparer.
            return CompareTo(obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            // A non-null argument that is not an OperationType makes this cast throw
            // InvalidCastException.
            return CompareTo((OperationType)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (OperationType)obj;
            if (other == null)
            {
                // A null argument sorts before every instance.
                return 1;
            }

            int tag = Tag;
            int otherTag = other.Tag;
            if (tag != otherTag)
            {
                // Example: a function (tag 0) compared with an operator (tag 1) gives 0 - 1 = -1.
                return tag - otherTag;
            }

            if (this is FunctionType function)
            {
                // Function names are compared ordinally, and comp is not used for this case.
                return string.CompareOrdinal(function.item, ((FunctionType)other).item);
            }

            // The tags match, so the other instance is also an OperatorType, and the two operators
            // are compared with comp.
            return ((OperatorType)this).item.CompareTo(((OperatorType)other).item, comp);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this is FunctionType function)
            {
                // A null name hashes as 0, so such a function hashes to HashOffset alone.
                int itemHash = function.item == null ? 0 : function.item.GetHashCode();
                return HashOffset + itemHash;
            }

            var operatorType = (OperatorType)this;
            // (1 << 6) + (1 >> 2) evaluates to 64 + 0. An operator therefore hashes to HashOffset
            // + 64 + the operator's own hash under comp.
            return HashOffset + (operatorType.item.GetHashCode(comp) + ((1 << 6) + (1 >> 2)));
        }

        public sealed override int GetHashCode()
        {
            // Uses F#'s generic equality comparer, so the result matches GetHashCode(comp) with
            // that comparer.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(OperationType obj, IEqualityComparer comp)
        {
            // Different tags mean different cases, which are never equal. The casts below rely on
            // the tags having matched here.
            if (obj == null || Tag != obj.Tag)
            {
                return false;
            }

            if (this is FunctionType function)
            {
                // Names use ordinal string equality, and two null names count as equal. comp is
                // not used for this case.
                return string.Equals(function.item, ((FunctionType)obj).item);
            }

            return ((OperatorType)this).item.Equals(((OperatorType)obj).item, comp);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // A null argument, or one that is not an OperationType, is reported as unequal rather
            // than throwing.
            var other = obj as OperationType;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        public bool Equals(OperationType obj)
        {
            if (obj == null || Tag != obj.Tag)
            {
                return false;
            }

            if (this is FunctionType function)
            {
                return string.Equals(function.item, ((FunctionType)obj).item);
            }

            // Makes the same case split as the comparer overload, but compares the operators with
            // Operator's own Equals.
            return ((OperatorType)this).item.Equals(((OperatorType)obj).item);
        }

        public sealed override bool Equals(object obj)
        {
            var other = obj as OperationType;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// The DebuggerTypeProxy attribute on OperatorType shows this class in the debugger in its
        /// place. Its field is hidden from the debugger view.
        /// </summary>
        internal sealed class OperatorTypeDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal OperatorType OperatorView;

            public OperatorTypeDebugView(OperatorType operatorType)
            {
                OperatorView = operatorType;
            }
        }

        /// <summary>
        /// The DebuggerTypeProxy attribute on FunctionType shows this class in the debugger in its
        /// place.
        /// </summary>
        internal sealed class FunctionTypeDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FunctionType FunctionView;

            public FunctionTypeDebugView(FunctionType functionType)
            {
                FunctionView = functionType;
            }
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(FunctionTypeDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class FunctionType : OperationType
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            /// <summary>
            /// Accepts a null name; comparison, hashing and equality all handle that case.
            /// </summary>
            internal FunctionType(string item)
            {
                this.item = item;
            }

            public string Item
            {
                get { return item; }
            }
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(OperatorTypeDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class OperatorType : OperationType
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Operator item;

            /// <summary>
            /// Stores the operator that comparison, equality and hashing read through the inherited
            /// members.
            /// </summary>
            internal OperatorType(Operator item)
            {
                this.item = item;
            }

            public Operator Item
            {
                get { return item; }
            }
        }
    }
}

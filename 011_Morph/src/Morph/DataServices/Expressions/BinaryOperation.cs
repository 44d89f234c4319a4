/*
 * Defines a binary operation value that pairs an operation kind with two behaviours: a curried
 * function that builds a LINQ expression from two operand expressions, and a function that
 * evaluates a pair of Cell values to a Cell. The kind is a two-case union, either a named function
 * carrying a string or an operator carrying a BinaryOperator. Equality and hashing of the
 * operation look only at that kind. The union supplies its own ordering, equality and hashing,
 * each of which checks the case first and the carried item second, so kinds can serve as
 * dictionary keys and be sorted.
 */
using System;
using System.Collections.Generic;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions
{
    /// <summary>
    /// Record of a kind plus two functions; the public members are read-only properties over
    /// internal fields that only the constructor sets.
    /// </summary>
    [Serializable]
    [Microsoft.FSharp.Core.NoComparison]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [Microsoft.FSharp.Core.CustomEquality]
    public sealed class BinaryOperation
    {
        /// <summary>
        /// Backing field for Type, hidden from the debugger so the value appears once, through the
        /// property.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal BinaryOperationType OperationKind;

        /// <summary>
        /// Curried: Invoke on the first operand expression returns a function that, given the
        /// second operand expression, yields the combined expression.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>> CompileFunc;

        /// <summary>
        /// Takes both operands as one tuple, unlike CompileFunc, which takes them one at a time.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Microsoft.FSharp.Core.FSharpFunc<Tuple<Cell, Cell>, Cell> EvaluateFunc;

        /// <summary>
        /// The index in CompilationMapping gives this member's place in the record's field order:
        /// Type is 0, Compile 1 and Evaluate 2.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public BinaryOperationType Type { get { return this.OperationKind; } }

        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>> Compile { get { return this.CompileFunc; } }

        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public Microsoft.FSharp.Core.FSharpFunc<Tuple<Cell, Cell>, Cell> Evaluate { get { return this.EvaluateFunc; } }

        public override string ToString()
        {
            // Prints with the F# core library's %+A structured format, so the output lists the
            // record's fields rather than just the type name.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<BinaryOperation, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<BinaryOperation, string>, Microsoft.FSharp.Core.Unit, string, string, BinaryOperation>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// Equality looks only at Type, so two operations with the same kind are equal even when
        /// their compile or evaluate functions differ.
        /// </summary>
        public override bool Equals(object yobj)
        {
            // as yields null both for null and for an object of another type, so either case falls
            // through to false.
            BinaryOperation objA = yobj as BinaryOperation;
            if (objA != null)
            { 
                BinaryOperation objB = objA; 
                // Compares the kinds through the comparer-taking Equals of BinaryOperationType,
                // using the generic equality comparer.
                return this.Type.Equals(objB.Type, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer); 
            } 
            return false;
        }
        
        public override int GetHashCode()
        {
            // Hashes only Type, which keeps equal operations (by Equals above) hashing alike; a
            // null Type makes this throw.
            return this.Type.GetHashCode();
        }
        
        /// <summary>
        /// No argument is checked; values are stored exactly as given.
        /// </summary>
        public BinaryOperation(BinaryOperationType type, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, Microsoft.FSharp.Core.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>> compile, Microsoft.FSharp.Core.FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate)
        {
            this.OperationKind = type;
            this.CompileFunc = compile;
            this.EvaluateFunc = evaluate;
        }
    }
    
    /// <summary>
    /// Closed two-case union: instances are made only through NewFunctionType and NewOperatorType,
    /// since every constructor is internal.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class BinaryOperationType: System.IEquatable<BinaryOperationType>, System.Collections.IStructuralEquatable, System.IComparable<BinaryOperationType>, System.IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Internal, so code outside the assembly cannot add cases; the Tag, comparison and hashing
        /// code below handles only the two known cases.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        internal BinaryOperationType()
        { }        
        
        /// <summary>
        /// Case 0, carrying a name; the string may be null, which the hashing, ordinal comparison
        /// and String.Equals calls below all accept.
        /// </summary>
        [Serializable]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class FunctionType: BinaryOperationType
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal FunctionType(string item)
            {
                this.item = item;
            }
            
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public string Item
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
            
            /// <summary>
            /// readonly, so a case never changes after construction and its hash stays stable.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string item;
        }
        
        /// <summary>
        /// Returns the base type, so callers tell the case apart with IsFunctionType,
        /// IsOperatorType or Tag.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        public static BinaryOperationType NewFunctionType(string item)
        {
            return new BinaryOperationType.FunctionType(item);
        }
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        public bool IsFunctionType
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this is BinaryOperationType.FunctionType;
            }
        }
        
        /// <summary>
        /// Case 1, carrying a BinaryOperator.
        /// </summary>
        [Serializable]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class OperatorType: BinaryOperationType
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal OperatorType(BinaryOperator item)
            {
                this.item = item;
            }
            
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public BinaryOperator Item
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
            
            /// <summary>
            /// readonly for the same reason as the name field of FunctionType.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly BinaryOperator item;
        }
        
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        public static BinaryOperationType NewOperatorType(BinaryOperator item)
        {
            return new BinaryOperationType.OperatorType(item);
        }
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        public bool IsOperatorType
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this is BinaryOperationType.OperatorType;
            }
        }
        
        /// <summary>
        /// 0 for FunctionType and 1 for OperatorType; comparison uses it to order the cases before
        /// looking at their items.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        public int Tag
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return (this is BinaryOperationType.OperatorType) ? 1 : 0;
            }
        }
        
        /// <summary>
        /// Called by the DebuggerDisplay attributes on the union and its cases; nq shows the
        /// returned string without surrounding quotes.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<BinaryOperationType, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<BinaryOperationType, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+A")).Invoke(this);
        }
        
        public override string ToString()
        {
            return 
              Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<BinaryOperationType, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<BinaryOperationType, string>, Microsoft.FSharp.Core.Unit, string, string, BinaryOperationType>("%+A")).Invoke(this)
            ;
        }
        
        /// <summary>
        /// Orders first by Tag, so every FunctionType sorts before every OperatorType (0 - 1 gives
        /// -1), then by the carried item.
        /// </summary>
        public int CompareTo(BinaryOperationType obj)
        {
            if (this != null)
            {
                // A null argument sorts below any instance.
                if (obj == null)
                    return 1;

                int thisTag = this.Tag;
                int objTag = obj.Tag;
                if (thisTag != objTag)
                    return thisTag - objTag;

                // Tags are equal here, so obj is the same case as this and the casts succeed;
                // names are compared ordinally, with null sorting first.
                if (this is BinaryOperationType.FunctionType)
                    return System.String.CompareOrdinal(((BinaryOperationType.FunctionType) this).item, ((BinaryOperationType.FunctionType) obj).item);

                // Operator items are compared with the generic comparer.
                return ((BinaryOperationType.OperatorType) this).item.CompareTo(((BinaryOperationType.OperatorType) obj).item, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
            }
            else
            {
                return (obj != null) ? (-1) : 0;
            }
        }
        
        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for an object that is not a
            // BinaryOperationType; null passes the cast and compares as 1.
            return this.CompareTo((BinaryOperationType) obj);
        }
        
        /// <summary>
        /// Same ordering as the typed CompareTo, except that the supplied comparer is passed on for
        /// operator items; names are still compared ordinally.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            // A direct cast, so a wrong argument type throws here rather than returning a value.
            BinaryOperationType other = (BinaryOperationType) obj;
            
            if (this != null)
            {
                if (other == null)
                    return 1;

                int thisTag = this.Tag;
                int otherTag = other.Tag;
                if (thisTag != otherTag)
                    return thisTag - otherTag;

                if (this is BinaryOperationType.FunctionType)
                    return System.String.CompareOrdinal(((BinaryOperationType.FunctionType) this).item, ((BinaryOperationType.FunctionType) other).item);

                return ((BinaryOperationType.OperatorType) this).item.CompareTo(((BinaryOperationType.OperatorType) other).item, comp);
            }
            else
            {
                return (other != null) ? (-1) : 0;
            }
        }
        
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                // Mixes a fixed constant, a per-case term and the item hash. For a FunctionType
                // the term is (0 << 6) + (0 >> 2) = 0, so a name hashing to h gives -1640531527 +
                // h, and a null name gives -1640531527. For an OperatorType the term is (1 << 6) +
                // (1 >> 2) = 64 + 0 = 64, giving -1640531527 + 64 + the item's hash under comp.
                // The per-case term keeps the two cases apart when their item hashes coincide.
                return
                  this is BinaryOperationType.FunctionType
                    ?
                      (0 + (-1640531527 + ((((0 << 6) + (0 >> 2))) + (((object) ((BinaryOperationType.FunctionType) this).item) == null ? 0 : (((BinaryOperationType.FunctionType) this).item.GetHashCode())))))
                    :
                    (
                      this is BinaryOperationType.OperatorType
                        ?
                          (-1640531527 + ((((1 << 6) + (1 >> 2))) + (((BinaryOperationType.OperatorType) this).item.GetHashCode(comp))))
                        :
                          0
                    )
                ;
            }
            else
            {
                return 0;
            }
        }
        
        public sealed override int GetHashCode()
        {
            // Sealed so a case cannot override the hash; uses the structural hash with the generic
            // equality comparer.
            return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// Structural equality: both sides must be the same case with equal items, so a
        /// FunctionType never equals an OperatorType. Names use the static String.Equals, which is
        /// ordinal and accepts nulls, and the comparer is passed only to operator items.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            // as yields null for null or for a non-union object, which makes the result false.
            BinaryOperationType other = obj as BinaryOperationType;
            
            {
                return
                  this != null
                    ?
                    (
                      other != null
                        ?
                        (
                          (this is BinaryOperationType.FunctionType)
                            ?
                              (
                                (other is BinaryOperationType.FunctionType)
                                  ? System.String.Equals(((BinaryOperationType.FunctionType) this).item, ((BinaryOperationType.FunctionType) other).item)
                                  : false
                              )
                            :
                            (
                              (this is BinaryOperationType.OperatorType)
                                ?
                                  (
                                    (other is BinaryOperationType.OperatorType)
                                      ? ((BinaryOperationType.OperatorType) this).item.Equals(((BinaryOperationType.OperatorType) other).item, comp)
                                      : false
                                  )
                                :
                                  false
                            )
                        )
                        :
                          false
                    )
                    :
                      (obj != null ? false : true)
                ;
            }
        }
        
        /// <summary>
        /// Typed equality with the same case-by-case rules as the comparer-taking overload, except
        /// that operator items use their own Equals without a comparer.
        /// </summary>
        public bool Equals(BinaryOperationType obj)
        {
            if (this != null)
            {
                return
                  (obj != null)
                    ?
                    (
                      this is BinaryOperationType.FunctionType
                        ?
                          (
                            obj is BinaryOperationType.FunctionType
                              ? System.String.Equals(((BinaryOperationType.FunctionType) this).item, ((BinaryOperationType.FunctionType) obj).item)
                              : false
                          )
                        :
                        (
                          this is BinaryOperationType.OperatorType
                            ?
                              (
                                obj is BinaryOperationType.OperatorType
                                  ? ((BinaryOperationType.OperatorType) this).item.Equals(((BinaryOperationType.OperatorType) obj).item)
                                  : false
                              )
                            :
                              false
                        )
                    )
                    :
                      false
                ;
            }
            else
            {
                return (obj != null) ? false : true;
            }
        }
        
        /// <summary>
        /// Sealed; null or a non-union argument yields false, and anything else goes to the typed
        /// Equals.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            BinaryOperationType objA = obj as BinaryOperationType;
            
            {
                return
                  (objA != null)
                    ? this.Equals(objA)
                    : false
                ;
            }
        }
    }
}

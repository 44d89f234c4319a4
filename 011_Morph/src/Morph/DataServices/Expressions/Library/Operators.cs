/*
 * Models a closed set of sixteen expression operators as a tagged class whose instances are fixed
 * singletons, and pairs each operator with the functions that build and evaluate it. Operator
 * identity, ordering and hashing all rest on the integer tag alone, so two instances with the same
 * tag act as the same operator. OperatorMetadata holds one operator with a function that builds a
 * LINQ expression from argument expressions, a function that computes a Cell from argument Cells,
 * and the expected argument count; it only stores these and does not call them.
 */
namespace Morph.DataServices.Expressions.Library
{
    using System;
    using System.Collections;
    using System.Linq.Expressions;
    using Microsoft.FSharp.Core;
    using Morph.FSContracts;

    [Serializable]
    public sealed class Operator : IEquatable<Operator>, IStructuralEquatable, IComparable<Operator>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Tag from 0 to 15 naming the case; every comparison, hash and equality check reads only
        /// this field.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// One shared instance per case, created once at type initialization; the public static
        /// properties hand these out, and the Is properties test the tag rather than reference
        /// identity.
        /// </summary>
        internal static readonly Operator MinusInstance = new Operator(0);
        internal static readonly Operator NotInstance = new Operator(1);
        internal static readonly Operator DivInstance = new Operator(2);
        internal static readonly Operator MulInstance = new Operator(3);
        internal static readonly Operator ConcatInstance = new Operator(4);
        internal static readonly Operator AddInstance = new Operator(5);
        internal static readonly Operator SubtractInstance = new Operator(6);
        internal static readonly Operator GreaterInstance = new Operator(7);
        internal static readonly Operator GreaterEqualInstance = new Operator(8);
        internal static readonly Operator LessInstance = new Operator(9);
        internal static readonly Operator LessEqualInstance = new Operator(10);
        internal static readonly Operator EqualInstance = new Operator(11);
        internal static readonly Operator NotEqualInstance = new Operator(12);
        internal static readonly Operator OrInstance = new Operator(13);
        internal static readonly Operator AndInstance = new Operator(14);
        internal static readonly Operator IfInstance = new Operator(15);

        /// <summary>
        /// Internal, so outside code gets operators only through the static properties; an instance
        /// built here with a tag outside 0 to 15 matches no Is property.
        /// </summary>
        internal Operator(int tag)
        {
            _tag = tag;
        }

        public static Operator Minus { get { return MinusInstance; } }
        public bool IsMinus { get { return Tag == 0; } }

        public static Operator Not { get { return NotInstance; } }
        public bool IsNot { get { return Tag == 1; } }

        public static Operator Div { get { return DivInstance; } }
        public bool IsDiv { get { return Tag == 2; } }

        public static Operator Mul { get { return MulInstance; } }
        public bool IsMul { get { return Tag == 3; } }

        public static Operator Concat { get { return ConcatInstance; } }
        public bool IsConcat { get { return Tag == 4; } }

        public static Operator Add { get { return AddInstance; } }
        public bool IsAdd { get { return Tag == 5; } }

        public static Operator Subtract { get { return SubtractInstance; } }
        public bool IsSubtract { get { return Tag == 6; } }

        public static Operator Greater { get { return GreaterInstance; } }
        public bool IsGreater { get { return Tag == 7; } }

        public static Operator GreaterEqual { get { return GreaterEqualInstance; } }
        public bool IsGreaterEqual { get { return Tag == 8; } }

        public static Operator Less { get { return LessInstance; } }
        public bool IsLess { get { return Tag == 9; } }

        public static Operator LessEqual { get { return LessEqualInstance; } }
        public bool IsLessEqual { get { return Tag == 10; } }

        public static Operator Equal { get { return EqualInstance; } }
        public bool IsEqual { get { return Tag == 11; } }

        public static Operator NotEqual { get { return NotEqualInstance; } }
        public bool IsNotEqual { get { return Tag == 12; } }

        public static Operator Or { get { return OrInstance; } }
        public bool IsOr { get { return Tag == 13; } }

        public static Operator And { get { return AndInstance; } }
        public bool IsAnd { get { return Tag == 14; } }

        public static Operator If { get { return IfInstance; } }
        public bool IsIf { get { return Tag == 15; } }

        public int Tag
        {
            get { return _tag; }
        }

        public override string ToString()
        {
            // Renders the operator through F# printf formatting, with the format taken from
            // FormatStringSource and applied to this instance.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Operator, string>>(
                new PrintfFormat<FSharpFunc<Operator, string>, Unit, string, string, Operator>(FormatStringSource.awh(-1288353767))).Invoke(this);
        }

        public int CompareTo(Operator obj)
        {
            if (obj == null)
            {
                return 1;
            }
            // Orders by tag, so Add (5) against Less (9) gives -4; a non-null operator always
            // sorts after null. Tags stay small, so the subtraction cannot overflow.
            return _tag - obj._tag;
        }

        public int CompareTo(object obj)
        {
            // A non-null argument that is not an Operator makes the cast throw
            // InvalidCastException, while null reaches the typed overload and yields 1.
            return CompareTo((Operator)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            Operator other = (Operator)obj;
            if (other == null)
            {
                return 1;
            }
            // The comparer is ignored, so the ordering is the same tag difference as in the typed
            // overload.
            return _tag - other._tag;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash is the tag itself, so equal operators hash equally whatever comparer is
            // passed.
            return _tag;
        }

        public override int GetHashCode()
        {
            // Delegates to the structural overload, which ignores the F# generic comparer and
            // still returns the tag.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(Operator obj, IEqualityComparer comp)
        {
            // Equality by tag only; the comparer is unused and null is never equal.
            return obj != null && _tag == obj._tag;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // Any object that is not an Operator, null included, compares unequal instead of
            // throwing.
            Operator other = obj as Operator;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        public bool Equals(Operator obj)
        {
            return obj != null && _tag == obj._tag;
        }

        public override bool Equals(object obj)
        {
            Operator other = obj as Operator;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Immutable record of one operator's implementation: the compile function turns argument
    /// expressions into one LINQ expression, the evaluate function turns argument Cells into a
    /// result Cell, and the count records how many arguments the operator takes.
    /// </summary>
    [Serializable]
    public sealed class OperatorMetadata
    {
        internal Operator operatorValue;
        internal FSharpFunc<Expression[], Expression> compileFunc;
        internal FSharpFunc<Cell[], Cell> evaluateFunc;
        internal int argsCount;

        /// <summary>
        /// Stores the arguments as given, with no null or count checks, so the caller must keep
        /// argsNumber consistent with what both functions expect.
        /// </summary>
        public OperatorMetadata(Operator @operator, FSharpFunc<Expression[], Expression> compile, FSharpFunc<Cell[], Cell> evaluate, int argsNumber)
        {
            operatorValue = @operator;
            compileFunc = compile;
            evaluateFunc = evaluate;
            argsCount = argsNumber;
        }

        public Operator Operator
        {
            get { return operatorValue; }
        }

        public FSharpFunc<Expression[], Expression> Compile
        {
            get { return compileFunc; }
        }

        public FSharpFunc<Cell[], Cell> Evaluate
        {
            get { return evaluateFunc; }
        }

        public int ArgsNumber
        {
            get { return argsCount; }
        }

        public override string ToString()
        {
            // Uses the same FormatStringSource format call as Operator.ToString, here typed to
            // OperatorMetadata.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<OperatorMetadata, string>>(
                new PrintfFormat<FSharpFunc<OperatorMetadata, string>, Unit, string, string, OperatorMetadata>(FormatStringSource.awh(-1288353767))).Invoke(this);
        }
    }
}

/*
 * Implements the binary and unary operators of the expression evaluator over the F# Cell union:
 * arithmetic, division, concatenation, ordering, equality, boolean logic, negation and a
 * conditional. Each operator pattern-matches on the Cell cases of its operands and reports bad
 * input by returning an Error cell with a message, not by throwing. Addition, subtraction and
 * multiplication go through arithmeticOp, which takes a curried decimal function. The nested
 * Operation classes supply those decimal functions, and the Closure classes wrap one of them with
 * an operator-specific error message as a tupled Cell function that F# code can call.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation
{
    public static partial class Shared
    {
        /// <summary>
        /// Maps the Empty cell to an empty string and returns Content for any other case, so
        /// concatenating with an empty cell adds nothing.
        /// </summary>
        public static string CellText(Cell cell)
        {
            if (Cell.Empty.Equals(cell))
            {
                return string.Empty;
            }
            return cell.Content;
        }

        /// <summary>
        /// Returns Some only when Helper.isIntegral accepts x and x lies within the int range; for
        /// example 3000000000 gives None because it exceeds int.MaxValue.
        /// </summary>
        public static FSharpOption<int> ToOptionalInt(decimal x)
        {
            // The bounds are checked before the cast so the (int) conversion below cannot
            // overflow.
            if (Helper.isIntegral(x) && x <= Convert.ToDecimal(int.MaxValue) && x >= Convert.ToDecimal(int.MinValue))
            {
                return FSharpOption<int>.Some((int)x);
            }
            return FSharpOption<int>.None;
        }
    }

    public static class Operators
    {
        /// <summary>
        /// Treats an Empty operand as 0 and combines Number and Empty operands in any mix; any
        /// Text, Boolean or Error operand yields Error(err). For example, subtraction with Number 5
        /// and Empty computes 5 - 0 = 5. InvokeFast takes F#'s two-argument fast path when fn is an
        /// OptimizedClosures instance such as AddOperation.
        /// </summary>
        public static Cell arithmeticOp(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> fn, string err, Cell a, Cell b)
        {
            if (a is Cell.Number c)
            {
                if (b is Cell.Number d)
                {
                    return Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast(fn, c.Item, d.Item));
                }
                if (b.IsEmpty)
                {
                    return Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast(fn, c.Item, 0M));
                }
                return Cell.NewError(err);
            }
            if (a.IsEmpty)
            {
                if (b is Cell.Number e)
                {
                    return Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast(fn, 0M, e.Item));
                }
                if (b.IsEmpty)
                {
                    return Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast(fn, 0M, 0M));
                }
                return Cell.NewError(err);
            }
            return Cell.NewError(err);
        }

        /// <summary>
        /// Exposes the tupled Cell functions held by CellOperators, so these operators take a Tuple
        /// of two cells rather than two separate arguments.
        /// </summary>
        public static FSharpFunc<Tuple<Cell, Cell>, Cell> opAdd
        {
            get { return CellOperators.CellAddOperator; }
        }

        public static FSharpFunc<Tuple<Cell, Cell>, Cell> opSubtract
        {
            get { return CellOperators.CellSubtractOperator; }
        }

        public static FSharpFunc<Tuple<Cell, Cell>, Cell> opMultiply
        {
            get { return CellOperators.CellMultiplyOperator; }
        }

        /// <summary>
        /// Divides only when the divisor is a nonzero Number; an Empty dividend counts as 0, so
        /// Empty / 4 gives 0, and 7 / 2 gives 3.5 in decimal arithmetic.
        /// </summary>
        public static Cell opDiv(Cell left, Cell right)
        {
            if (right is Cell.Number divisor && divisor.Item != 0M)
            {
                if (left is Cell.Number dividend)
                {
                    return Cell.NewNumber(dividend.Item / divisor.Item);
                }
                if (left.IsEmpty)
                {
                    return Cell.NewNumber(0M);
                }
                return Cell.NewError("Invalid argument types for operator /");
            }
            // Reached when the divisor is zero, Empty or not a number. An Empty divisor counts as
            // zero and reports divide-by-zero; Text, Boolean or Error divisors report invalid
            // argument types.
            if (right.IsNumber || right.IsEmpty)
            {
                return Cell.NewError("System.DivideByZeroException: Attempted to divide by zero.");
            }
            return Cell.NewError("Invalid argument types for operator /");
        }

        /// <summary>
        /// No case check is made, so every pair of cells yields a Text cell built from the two
        /// CellText strings.
        /// </summary>
        public static Cell opConcat(Cell left, Cell right)
        {
            string a = Shared.CellText(left);
            string b = Shared.CellText(right);

            return Cell.NewText(a + b);
        }

        /// <summary>
        /// Only Number against Number is compared; unlike arithmetic, Empty is not read as zero
        /// here. The error message depends on whether either side is Text.
        /// </summary>
        public static Cell opGreater(Cell left, Cell right)
        {
            if (left is Cell.Number y && right is Cell.Number x)
            {
                return Cell.NewBoolean(y.Item > x.Item);
            }
            if (left.IsText || right.IsText)
            {
                return Cell.NewError("Cannot convert argument to decimal for relational operator >");
            }
            return Cell.NewError("Argument-of-interest cannot be converted to decimal for relational operator >");
        }

        /// <summary>
        /// Mirrors opGreater with the &lt; comparison and the same error rules.
        /// </summary>
        public static Cell opLess(Cell left, Cell right)
        {
            if (left is Cell.Number y && right is Cell.Number x)
            {
                return Cell.NewBoolean(y.Item < x.Item);
            }
            if (left.IsText || right.IsText)
            {
                return Cell.NewError("Cannot convert argument to decimal for relational operator <");
            }
            return Cell.NewError("Argument-of-interest cannot be converted to decimal for relational operator <");
        }

        /// <summary>
        /// Also accepts two Empty cells as true, but Empty against a Number still returns an error
        /// rather than comparing with zero.
        /// </summary>
        public static Cell opGreaterEqual(Cell left, Cell right)
        {
            if (left is Cell.Number y && right is Cell.Number x)
            {
                return Cell.NewBoolean(y.Item >= x.Item);
            }
            if (left.IsEmpty && right.IsEmpty)
            {
                return Cell.NewBoolean(true);
            }
            if (left.IsText || right.IsText)
            {
                return Cell.NewError("Cannot convert argument to decimal for relational operator >=");
            }
            return Cell.NewError("Argument-of-interest cannot be converted to decimal for relational operator >=");
        }

        /// <summary>
        /// Mirrors opGreaterEqual with &lt;=, including the rule that two Empty cells compare as
        /// true.
        /// </summary>
        public static Cell opLessEqual(Cell left, Cell right)
        {
            if (left is Cell.Number y && right is Cell.Number x)
            {
                return Cell.NewBoolean(y.Item <= x.Item);
            }
            if (left.IsEmpty && right.IsEmpty)
            {
                return Cell.NewBoolean(true);
            }
            if (left.IsText || right.IsText)
            {
                return Cell.NewError("Cannot convert argument to decimal for relational operator <=");
            }
            return Cell.NewError("Argument-of-interest cannot be converted to decimal for relational operator <=");
        }

        /// <summary>
        /// Compares without coercion: the left case decides the type, and a right operand of
        /// another case gives false, so Number 0 equals Empty is false. Text uses ordinal,
        /// case-sensitive string.Equals. Error on the left reaches the last line and gives false,
        /// because it is not Empty.
        /// </summary>
        public static Cell opEqual(Cell left, Cell right)
        {
            if (left is Cell.Number leftNumber)
            {
                return Cell.NewBoolean(right is Cell.Number rightNumber && leftNumber.Item == rightNumber.Item);
            }
            if (left is Cell.Boolean leftBoolean)
            {
                return Cell.NewBoolean(right is Cell.Boolean rightBoolean && leftBoolean.Item == rightBoolean.Item);
            }
            if (left is Cell.Text leftText)
            {
                return Cell.NewBoolean(right is Cell.Text rightText && string.Equals(leftText.Item, rightText.Item));
            }
            return Cell.NewBoolean(left.IsEmpty && right.IsEmpty);
        }

        /// <summary>
        /// Exact negation of opEqual case by case, so Number 0 against Empty gives true.
        /// </summary>
        public static Cell opNotEqual(Cell left, Cell right)
        {
            if (left is Cell.Number leftNumber)
            {
                return Cell.NewBoolean(!(right is Cell.Number rightNumber && leftNumber.Item == rightNumber.Item));
            }
            if (left is Cell.Boolean leftBoolean)
            {
                return Cell.NewBoolean(!(right is Cell.Boolean rightBoolean && leftBoolean.Item == rightBoolean.Item));
            }
            if (left is Cell.Text leftText)
            {
                return Cell.NewBoolean(!(right is Cell.Text rightText && string.Equals(leftText.Item, rightText.Item)));
            }
            return Cell.NewBoolean(!(left.IsEmpty && right.IsEmpty));
        }

        // Boolean Operators
        public static Cell opOr(Cell left, Cell right)
        {
            // Both operands must be Boolean; Empty, Number, Text or Error on either side yields
            // the error. Both cells are already evaluated, so there is no short-circuit.
            if (left is Cell.Boolean y && right is Cell.Boolean x)
            {
                return Cell.NewBoolean(y.Item || x.Item);
            }
            return Cell.NewError("Invalid or NULL value");
        }

        /// <summary>
        /// Same rules as opOr, combining the two Boolean values with logical and.
        /// </summary>
        public static Cell opAnd(Cell left, Cell right)
        {
            if (left is Cell.Boolean y && right is Cell.Boolean x)
            {
                return Cell.NewBoolean(y.Item && x.Item);
            }
            return Cell.NewError("Invalid or NULL value");
        }

        /// <summary>
        /// Only a Boolean operand is negated; every other case, Empty included, yields the error
        /// cell.
        /// </summary>
        public static Cell opNot(Cell operand)
        {
            if (operand is Cell.Boolean x)
            {
                return Cell.NewBoolean(!x.Item);
            }
            return Cell.NewError("Invalid or NULL value");
        }

        /// <summary>
        /// Empty negates to 0, matching the zero treatment in arithmeticOp; other non-Number cases
        /// yield an error.
        /// </summary>
        public static Cell opUnaryMinus(Cell operand)
        {
            if (operand is Cell.Number x)
            {
                return Cell.NewNumber(-x.Item);
            }
            if (operand.IsEmpty)
            {
                return Cell.NewNumber(0M);
            }
            return Cell.NewError("Invalid or NULL value");
        }

        /// <summary>
        /// Returns x or y unchanged, so an Error in the branch not taken is discarded. A condition
        /// of any case other than Boolean, Number included, gives an error.
        /// </summary>
        public static Cell opIf(Cell condition, Cell x, Cell y)
        {
            if (condition is Cell.Boolean b)
            {
                return b.Item ? x : y;
            }
            return Cell.NewError("First paramater cannot be a error or an empty cell!");
        }

        /// <summary>
        /// Deriving from OptimizedClosures lets InvokeFast call Invoke(a, b) directly without
        /// building a partial application; Instance is a shared singleton because the class holds
        /// no state.
        /// </summary>
        internal sealed class AddOperation : OptimizedClosures.FSharpFunc<decimal, decimal, decimal>
        {
            internal static readonly AddOperation Instance = new AddOperation();

            internal AddOperation()
            {
            }

            public override decimal Invoke(decimal a, decimal b)
            {
                return a + b;
            }
        }

        /// <summary>
        /// Adapts a curried decimal function to a function of a Cell pair, fixing the + error
        /// message passed to arithmeticOp.
        /// </summary>
        internal sealed class ArithmeticAddClosure : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            /// <summary>
            /// Public and mutable, so the function used can be replaced after construction.
            /// </summary>
            public FSharpFunc<decimal, FSharpFunc<decimal, decimal>> fn;

            internal ArithmeticAddClosure(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> fn)
            {
                this.fn = fn;
            }

            public override Cell Invoke(Tuple<Cell, Cell> args)
            {
                return arithmeticOp(fn, "Invalid argument types for operator +", args.Item1, args.Item2);
            }
        }

        /// <summary>
        /// Two-argument decimal multiply with the same fast-invoke shape as AddOperation.
        /// </summary>
        internal sealed class MultiplyOperation : OptimizedClosures.FSharpFunc<decimal, decimal, decimal>
        {
            internal static readonly MultiplyOperation Instance = new MultiplyOperation();

            internal MultiplyOperation()
            {
            }

            public override decimal Invoke(decimal a, decimal b)
            {
                return a * b;
            }
        }

        /// <summary>
        /// Same adapter as ArithmeticAddClosure, with the * error message.
        /// </summary>
        internal sealed class ArithmeticMultiplyClosure : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            public FSharpFunc<decimal, FSharpFunc<decimal, decimal>> fn;

            internal ArithmeticMultiplyClosure(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> fn)
            {
                this.fn = fn;
            }

            public override Cell Invoke(Tuple<Cell, Cell> args)
            {
                return arithmeticOp(fn, "Invalid argument types for operator *", args.Item1, args.Item2);
            }
        }

        /// <summary>
        /// Computes a - b; operand order matters, since arithmeticOp passes the left cell as a.
        /// </summary>
        internal sealed class SubtractOperation : OptimizedClosures.FSharpFunc<decimal, decimal, decimal>
        {
            internal static readonly SubtractOperation Instance = new SubtractOperation();

            internal SubtractOperation()
            {
            }

            public override decimal Invoke(decimal a, decimal b)
            {
                return a - b;
            }
        }

        /// <summary>
        /// Same adapter as ArithmeticAddClosure, with the - error message.
        /// </summary>
        internal sealed class ArithmeticSubtractClosure : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            public FSharpFunc<decimal, FSharpFunc<decimal, decimal>> fn;

            internal ArithmeticSubtractClosure(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> fn)
            {
                this.fn = fn;
            }

            public override Cell Invoke(Tuple<Cell, Cell> args)
            {
                return arithmeticOp(fn, "Invalid argument types for operator -", args.Item1, args.Item2);
            }
        }
    }
}

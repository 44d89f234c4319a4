/*
 * Resolves operator symbols and identifier names from expression text into cell functions that the
 * Morph expression engine can evaluate. ResolveOperatorTerm gives each operator symbol a
 * precedence and an associativity, and gets the function itself from ResolveBinaryOperator or
 * ResolveUnaryOperator. ResolveTerm first asks TryGetConstant whether a name is a constant, and
 * otherwise hands it to ResolveFunction, which wraps the matching implementation in the right
 * Syntax.Func case for its arity. Every accepted spelling is fetched from LicenseStrings.bua and
 * compared with string.Equals, so the exact text lives there rather than here. The nested sealed
 * classes are F# closure objects: each one unpacks a tuple of cells and either computes the result
 * itself or forwards it to the Functions* modules. An unknown symbol or name raises a plain
 * System.Exception.
 */
using System;
using Morph.CSContracts;
using Microsoft.FSharp.Core;
using Syntax = Morph.DataServices.Syntax;
using FSContracts = Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// The class is static and keeps no fields, so resolution is the same on every call. The only
    /// exceptions are the clock and user-account constants in TryGetConstant, which read the
    /// environment each time they are matched.
    /// </summary>
    internal static class ExpressionLexer
    {
        /// <summary>
        /// Shared by the add, subtract and multiply cell wrappers. A tag-4 cell is read as
        /// Cell.Number and a tag-1 cell stands in for 0m on either side. Any other pairing returns
        /// an Error cell that carries errorMessage. Worked example with subtraction: Number 7 and a
        /// tag-1 cell give 7 - 0 = 7; a tag-1 cell and Number 7 give 0 - 7 = -7; two tag-1 cells
        /// give 0 - 0 = 0. Exceptions thrown by the decimal function, such as OverflowException,
        /// are not caught here.
        /// </summary>
        internal static FSContracts.Cell ApplyNumericOperator(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> function, string errorMessage, FSContracts.Cell left, FSContracts.Cell right)
        {
            switch (left.Tag)
            {
                // Tag 4 is the case that the code casts to Cell.Number, so the cast on the next
                // line cannot fail inside this branch.
                case 4:
                    FSContracts.Cell.Number leftNumber = (FSContracts.Cell.Number)left;
                    switch (right.Tag)
                    {
                        case 4:
                            decimal rightValue = ((FSContracts.Cell.Number)right).Item;
                            // InvokeFast passes both decimals in one call. When function is an
                            // OptimizedClosures subclass such as DecimalAddFunction, it reaches
                            // the two-argument Invoke directly without building an intermediate
                            // partial application.
                            return FSContracts.Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast<decimal>(function, leftNumber.Item, rightValue));
                        // A tag-1 right operand is replaced by zero, so Number 5 times a tag-1
                        // cell gives 5 * 0 = 0, and Number 5 plus it gives 5.
                        case 1:
                            return FSContracts.Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast<decimal>(function, leftNumber.Item, 0m));
                    }
                    // Reached when the left operand is a number but the right one is neither tag 4
                    // nor tag 1, for example Number 3 with a Text cell. Control falls out of the
                    // outer switch to the error return.
                    break;
                // A tag-1 left operand also counts as zero, so the subtraction of Number 4 from it
                // gives 0 - 4 = -4.
                case 1:
                    switch (right.Tag)
                    {
                        case 4:
                            decimal value = ((FSContracts.Cell.Number)right).Item;
                            return FSContracts.Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast<decimal>(function, 0m, value));
                        case 1:
                            // Two tag-1 operands still produce a Number rather than propagating
                            // tag 1: zero for add, subtract and multiply.
                            return FSContracts.Cell.NewNumber(FSharpFunc<decimal, decimal>.InvokeFast<decimal>(function, 0m, 0m));
                    }
                    break;
            }
            // Errors are returned as cells, not thrown, so an expression with a mistyped operand
            // still evaluates, and the failure shows up in the result value.
            return FSContracts.Cell.NewError(errorMessage);
        }

        /// <summary>
        /// Maps an infix symbol to a function over a pair of cells. Comparisons run in order with
        /// ordinal, case-sensitive string.Equals, and the first match wins. Each call builds a new
        /// operator object. Add, subtract and multiply pair a decimal closure with a cell wrapper
        /// that routes through ApplyNumericOperator. Every other symbol gets a self-contained
        /// operator class. ResolveOperatorTerm calls this method again for the function part of
        /// each operator term, so the two methods must accept the same spellings.
        /// </summary>
        internal static FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell> ResolveBinaryOperator(string symbol)
        {
            // Assigned only in the three arithmetic branches, where it is handed straight to the
            // cell wrapper's constructor.
            FSharpFunc<decimal, FSharpFunc<decimal, decimal>> function;
            // Addition: the decimal closure does the arithmetic, and NumericAddCellFunction
            // handles tag checks and the tag-1-as-zero rule.
            if (string.Equals(symbol, LicenseStrings.bua(744109000)))
            {
                function = new DecimalAddFunction();
                return new NumericAddCellFunction(function);
            }
            if (string.Equals(symbol, LicenseStrings.bua(744109008)))
            {
                // Subtraction keeps operand order. The wrapper passes Item1 as left and Item2 as
                // right, so a - b is never swapped.
                function = new DecimalSubtractFunction();
                return new NumericSubtractCellFunction(function);
            }
            if (string.Equals(symbol, LicenseStrings.bua(744109016)))
            {
                function = new DecimalMultiplyFunction();
                return new NumericMultiplyCellFunction(function);
            }
            // Division has its own class rather than going through ApplyNumericOperator, because
            // it must reject a zero or tag-1 divisor before dividing.
            if (string.Equals(symbol, LicenseStrings.bua(744109024)))
            {
                return new DivideCellsOperator();
            }
            // Concatenation converts both sides to text through Syntax.TextOfCell, so it accepts
            // operands of any tag.
            if (string.Equals(symbol, LicenseStrings.bua(744109032)))
            {
                return new ConcatTextOperator();
            }
            // The strict comparisons return an Error cell for anything but two numbers, unlike the
            // non-strict forms below, which also accept two tag-1 cells.
            if (string.Equals(symbol, LicenseStrings.bua(744097709)))
            {
                return new GreaterThanOperator();
            }
            if (string.Equals(symbol, LicenseStrings.bua(744109040)))
            {
                return new LessThanOperator();
            }
            // Two different spellings resolve to the same operator class, so either one in an
            // expression gives identical results.
            if (string.Equals(symbol, LicenseStrings.bua(744109048)) || string.Equals(symbol, LicenseStrings.bua(744108931)))
            {
                return new GreaterOrEqualOperator();
            }
            // As with greater-or-equal, two spellings share LessOrEqualOperator.
            if (string.Equals(symbol, LicenseStrings.bua(744108938)) || string.Equals(symbol, LicenseStrings.bua(744108949)))
            {
                return new LessOrEqualOperator();
            }
            // Equality never returns an Error cell. Mismatched tags simply compare as false.
            if (string.Equals(symbol, LicenseStrings.bua(744108956)))
            {
                return new EqualityOperator();
            }
            // Inequality has two accepted spellings, and both give InequalityOperator, the exact
            // complement of EqualityOperator over the same tag pairs.
            if (string.Equals(symbol, LicenseStrings.bua(744108964)) || string.Equals(symbol, LicenseStrings.bua(744108975)))
            {
                return new InequalityOperator();
            }
            // OrOperator and AndOperator receive both operands already evaluated as a tuple, so
            // neither side is skipped based on the other's value.
            if (string.Equals(symbol, LicenseStrings.bua(744108982)))
            {
                return new OrOperator();
            }
            if (string.Equals(symbol, LicenseStrings.bua(744108865)))
            {
                return new AndOperator();
            }
            // No symbol matched. The message is a prefix from LicenseStrings.bua followed by the
            // raw symbol, so the offending text appears in the exception message.
            string message = LicenseStrings.bua(744108875) + symbol;
            throw new Exception(message);
        }

        /// <summary>
        /// The single prefix operator accepted is the one mapped to LogicalNotOperator. Any other
        /// symbol throws, with a prefix from LicenseStrings.bua followed by the symbol.
        /// </summary>
        internal static FSharpFunc<FSContracts.Cell, FSContracts.Cell> ResolveUnaryOperator(string symbol)
        {
            if (string.Equals(symbol, LicenseStrings.bua(744108907)))
            {
                return new LogicalNotOperator();
            }
            string message = LicenseStrings.bua(744108917) + symbol;
            throw new Exception(message);
        }

        /// <summary>
        /// Builds the operator term a parser needs: the function, a precedence level and an
        /// associativity. Levels are 15 for concatenation, 12 for multiply and divide, 10 for add
        /// and subtract, 8 for ordering comparisons, 7 for equality and inequality, 6 for the
        /// prefix not, 5 for and, and 4 for or. So multiply and divide sit above add and subtract,
        /// and or sits lowest. Each branch re-enters ResolveBinaryOperator or ResolveUnaryOperator
        /// with the same symbol, so a spelling added here but not there throws from the inner call.
        /// </summary>
        internal static Syntax.Term ResolveOperatorTerm(string symbol)
        {
            // Concatenation gets the highest level, 15, above every arithmetic operator.
            if (string.Equals(symbol, LicenseStrings.bua(744109032)))
            {
                return Syntax.Term.NewOperator(Syntax.Func.NewBinary(ResolveBinaryOperator(symbol)), 15, Syntax.Associativity.Left);
            }
            // Divide and multiply share level 12 and are left-associative, so a chain is grouped
            // from the left. For example, 8 / 4 * 2 evaluates as (8 / 4) * 2 = 4, not 8 / (4 * 2)
            // = 1.
            if (string.Equals(symbol, LicenseStrings.bua(744109024)) || string.Equals(symbol, LicenseStrings.bua(744109016)))
            {
                return Syntax.Term.NewOperator(Syntax.Func.NewBinary(ResolveBinaryOperator(symbol)), 12, Syntax.Associativity.Left);
            }
            // Add and subtract share level 10. Left associativity gives 10 - 3 - 2 = (10 - 3) - 2
            // = 5 rather than 10 - (3 - 2) = 9.
            if (string.Equals(symbol, LicenseStrings.bua(744109000)) || string.Equals(symbol, LicenseStrings.bua(744109008)))
            {
                return Syntax.Term.NewOperator(Syntax.Func.NewBinary(ResolveBinaryOperator(symbol)), 10, Syntax.Associativity.Left);
            }
            // These four spellings resolve, through ResolveBinaryOperator, to GreaterThanOperator,
            // one of the GreaterOrEqualOperator spellings, LessThanOperator and one of the
            // LessOrEqualOperator spellings, all at level 8.
            if (string.Equals(symbol, LicenseStrings.bua(744097709)) || string.Equals(symbol, LicenseStrings.bua(744108931))
                || string.Equals(symbol, LicenseStrings.bua(744109040)) || string.Equals(symbol, LicenseStrings.bua(744108949)))
            {
                return Syntax.Term.NewOperator(Syntax.Func.NewBinary(ResolveBinaryOperator(symbol)), 8, Syntax.Associativity.Left);
            }
            // Equality and both inequality spellings share level 7, one below the ordering
            // comparisons.
            if (string.Equals(symbol, LicenseStrings.bua(744108956)) || string.Equals(symbol, LicenseStrings.bua(744108975))
                || string.Equals(symbol, LicenseStrings.bua(744108964)))
            {
                return Syntax.Term.NewOperator(Syntax.Func.NewBinary(ResolveBinaryOperator(symbol)), 7, Syntax.Associativity.Left);
            }
            if (string.Equals(symbol, LicenseStrings.bua(744108907)))
            {
                // The only right-associative and the only unary entry. It is wrapped with
                // Func.NewUnary around the function from ResolveUnaryOperator, so a repeated
                // prefix nests inward, giving not(not x).
                return Syntax.Term.NewOperator(Syntax.Func.NewUnary(ResolveUnaryOperator(symbol)), 6, Syntax.Associativity.Right);
            }
            if (string.Equals(symbol, LicenseStrings.bua(744108865)))
            {
                // And sits at level 5, one above or at level 4, so a mixed chain groups the
                // and-parts first.
                return Syntax.Term.NewOperator(Syntax.Func.NewBinary(ResolveBinaryOperator(symbol)), 5, Syntax.Associativity.Left);
            }
            if (string.Equals(symbol, LicenseStrings.bua(744108982)))
            {
                return Syntax.Term.NewOperator(Syntax.Func.NewBinary(ResolveBinaryOperator(symbol)), 4, Syntax.Associativity.Left);
            }
            // Reached by any symbol outside the table, including any spelling that
            // ResolveBinaryOperator accepts but that is not listed in a branch above. The message
            // is the LicenseStrings.bua prefix plus the symbol.
            string message = LicenseStrings.bua(744108818) + symbol;
            throw new Exception(message);
        }

        /// <summary>
        /// Looks up a named constant and returns Some(cell), or null, which is how F# represents
        /// None for an option. Values are built fresh on each call, so the clock-based names
        /// reflect the moment of the call. ResolveTerm uses this method only as a presence test,
        /// and a null result sends the name on to ResolveFunction.
        /// </summary>
        internal static FSharpOption<FSContracts.Cell> TryGetConstant(string name)
        {
            if (string.Equals(name, LicenseStrings.bua(744108849)))
            {
                // The returned cell is Text whose content is another string fetched from
                // LicenseStrings.bua, not the name itself.
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.NewText(LicenseStrings.bua(744108861)));
            }
            if (string.Equals(name, LicenseStrings.bua(744108229)))
            {
                // Environment.NewLine depends on the host platform: two characters on Windows and
                // one elsewhere.
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.NewText(Environment.NewLine));
            }
            if (string.Equals(name, LicenseStrings.bua(744108245)))
            {
                // ToOADate gives days since 30 December 1899 as a double, with the time of day as
                // the fraction. DateTime.Today is midnight, so the fraction is always zero here.
                DateTime today = DateTime.Today;
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.NewNumber(Convert.ToDecimal(today.ToOADate())));
            }
            if (string.Equals(name, LicenseStrings.bua(744108257)))
            {
                // DateTime.Now keeps the local time of day, so 6:00 in the morning adds .25 and
                // noon adds .5 to the whole-day count.
                DateTime now = DateTime.Now;
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.NewNumber(Convert.ToDecimal(now.ToOADate())));
            }
            if (string.Equals(name, LicenseStrings.bua(744108267)))
            {
                // Cell.Nothing is a shared instance rather than a newly built cell.
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.Nothing);
            }
            if (string.Equals(name, LicenseStrings.bua(744108279)))
            {
                // Two separate names give the Boolean cells true and false.
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.NewBoolean(true));
            }
            if (string.Equals(name, LicenseStrings.bua(744108160)))
            {
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.NewBoolean(false));
            }
            if (string.Equals(name, LicenseStrings.bua(744108172)))
            {
                // Returns the shared FunctionsNumber.dxi cell as is, with no copy made here.
                return FSharpOption<FSContracts.Cell>.Some(FunctionsNumber.dxi);
            }
            if (string.Equals(name, LicenseStrings.bua(744108183)))
            {
                // Joins the Windows domain (or machine) name and the user name around a separator
                // from LicenseStrings.bua. Both values are read from Environment on every match.
                return FSharpOption<FSContracts.Cell>.Some(FSContracts.Cell.NewText(Environment.UserDomainName + LicenseStrings.bua(744108192) + Environment.UserName));
            }
            // No match gives null, that is None, and callers must test against null rather than
            // expect an empty Some.
            return null;
        }

        /// <summary>
        /// Maps a function name to a Syntax.Func whose case records the arity and how the caller
        /// should treat arguments: Unary, Binary, Ternary, CurriedBinary, CurriedTernary, Nullary,
        /// ConditionalBinary or ConditionalTernary, UnpropagatedUnary or UnpropagatedBinary, or one
        /// of the fixed cases at the end. The names are tested in sequence with ordinal
        /// string.Equals, and the first match wins. Most branches build a new adapter object, while
        /// a few hand out shared static function values. The unit argument is not read.
        /// </summary>
        internal static Syntax.Func ResolveFunction(string name, Unit unit)
        {
            // Text functions begin here. Several names share an implementation name across
            // arities: for example, FunctionsText.ckf is reached with one cell through
            // TextUnaryAdapter1, with two through TextBinaryAdapter1 and with three through
            // TextTernaryAdapter1. The adapter and Func case chosen for a name fix how many
            // arguments it takes.
            if (string.Equals(name, LicenseStrings.bua(744108200)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744108210)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744108223)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter2());
            }
            // These three text functions are computed inline by the adapter (lower case, upper
            // case, trim) instead of calling into FunctionsText.
            if (string.Equals(name, LicenseStrings.bua(744108107)))
            {
                return Syntax.Func.NewUnary(new LowerCaseTextOperator());
            }
            if (string.Equals(name, LicenseStrings.bua(744108119)))
            {
                return Syntax.Func.NewUnary(new UpperCaseTextOperator());
            }
            if (string.Equals(name, LicenseStrings.bua(744108131)))
            {
                return Syntax.Func.NewUnary(new TrimTextOperator());
            }
            if (string.Equals(name, LicenseStrings.bua(744108140)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744108156)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter3());
            }
            // A ternary form: the adapter unpacks a three-cell tuple and calls the three-argument
            // overload of FunctionsText.ckf.
            if (string.Equals(name, LicenseStrings.bua(744108042)))
            {
                return Syntax.Func.NewTernary(new TextTernaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744108052)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744108065)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744108078)))
            {
                return Syntax.Func.NewTernary(new TextTernaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744108092)))
            {
                return Syntax.Func.NewTernary(new TextTernaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744108491)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744108504)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744108523)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744108541)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744108429)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter9());
            }
            if (string.Equals(name, LicenseStrings.bua(744108444)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter10());
            }
            // Two different names resolve to the same TextTernaryAdapter4, so they are aliases
            // with identical behaviour.
            if (string.Equals(name, LicenseStrings.bua(744108460)) || string.Equals(name, LicenseStrings.bua(744108478)))
            {
                return Syntax.Func.NewTernary(new TextTernaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744108368)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744108381)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744108395)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter11());
            }
            if (string.Equals(name, LicenseStrings.bua(744108414)))
            {
                return Syntax.Func.NewTernary(new TextTernaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744108303)))
            {
                return Syntax.Func.NewTernary(new TextTernaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744108314)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter12());
            }
            if (string.Equals(name, LicenseStrings.bua(744108333)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter13());
            }
            if (string.Equals(name, LicenseStrings.bua(744108351)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter14());
            }
            if (string.Equals(name, LicenseStrings.bua(744109775)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744109786)))
            {
                return Syntax.Func.NewBinary(new TextBinaryAdapter15());
            }
            if (string.Equals(name, LicenseStrings.bua(744109803)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744109818)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744109705)))
            {
                // FunctionsText.dxl is used directly as a ready-made unary function value, so
                // every resolution of this name shares one instance.
                return Syntax.Func.NewUnary(FunctionsText.dxl);
            }
            if (string.Equals(name, LicenseStrings.bua(744109718)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter9());
            }
            if (string.Equals(name, LicenseStrings.bua(744109730)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter10());
            }
            if (string.Equals(name, LicenseStrings.bua(744109743)))
            {
                // Curried forms carry the name alongside the function in a tuple. The function
                // takes its first cell and returns another function for the rest, so the first
                // argument can be applied on its own.
                return Syntax.Func.NewCurriedBinary(new Tuple<string, FSharpFunc<FSContracts.Cell, FSharpFunc<FSContracts.Cell, FSContracts.Cell>>>(name, new CurriedTextAdapter1()));
            }
            if (string.Equals(name, LicenseStrings.bua(744109632)))
            {
                return Syntax.Func.NewCurriedBinary(new Tuple<string, FSharpFunc<FSContracts.Cell, FSharpFunc<FSContracts.Cell, FSContracts.Cell>>>(name, new CurriedTextAdapter2()));
            }
            if (string.Equals(name, LicenseStrings.bua(744109651)))
            {
                // Curried ternary: the first cell is applied alone, and the returned function then
                // takes the remaining two cells as a tuple.
                return Syntax.Func.NewCurriedTernary(new Tuple<string, FSharpFunc<FSContracts.Cell, FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>>>(name, new CurriedTextAdapter3()));
            }
            if (string.Equals(name, LicenseStrings.bua(744109668)))
            {
                return Syntax.Func.NewUnary(new TextUnaryAdapter11());
            }
            if (string.Equals(name, LicenseStrings.bua(744109682)))
            {
                // A nullary function: the shared FunctionsNumber.dxj value is stored as is and
                // takes no argument cells.
                return Syntax.Func.NewNullary(FunctionsNumber.dxj);
            }
            // Number functions begin here. As with text, several implementation names appear in
            // both unary and binary adapters, for example FunctionsNumber.cjn through
            // NumberUnaryAdapter1 and NumberBinaryAdapter1.
            if (string.Equals(name, LicenseStrings.bua(744109569)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744109579)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744109588)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744109600)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744109613)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744109624)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744110022)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744110032)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744110042)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744110052)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744110062)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744110074)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744109960)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744109970)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744109980)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744109990)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter9());
            }
            if (string.Equals(name, LicenseStrings.bua(744110000)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter10());
            }
            if (string.Equals(name, LicenseStrings.bua(744110010)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter11());
            }
            if (string.Equals(name, LicenseStrings.bua(744109892)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter12());
            }
            if (string.Equals(name, LicenseStrings.bua(744109905)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter13());
            }
            if (string.Equals(name, LicenseStrings.bua(744109914)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter14());
            }
            if (string.Equals(name, LicenseStrings.bua(744109927)))
            {
                return Syntax.Func.NewBinary(new NumberBinaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744109938)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter15());
            }
            if (string.Equals(name, LicenseStrings.bua(744109825)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter16());
            }
            if (string.Equals(name, LicenseStrings.bua(744109837)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter17());
            }
            if (string.Equals(name, LicenseStrings.bua(744109850)))
            {
                return Syntax.Func.NewUnary(new NumberUnaryAdapter18());
            }
            if (string.Equals(name, LicenseStrings.bua(744109866)))
            {
                // Date and time functions begin here. The first two use shared FunctionsDateTime
                // values directly, and later ones mix adapters with more shared values.
                return Syntax.Func.NewUnary(FunctionsDateTime.dwm);
            }
            if (string.Equals(name, LicenseStrings.bua(744109879)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dwn);
            }
            if (string.Equals(name, LicenseStrings.bua(744109251)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744109267)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744109286)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dwo);
            }
            if (string.Equals(name, LicenseStrings.bua(744109296)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744109184)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744109194)))
            {
                // The three-argument date form calls FunctionsDateTime.cib, the same name reached
                // with one cell by DateUnaryAdapter1 and with two by DateBinaryAdapter1.
                return Syntax.Func.NewTernary(new DateTernaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744109211)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744109222)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744109235)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744109121)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744109137)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dwp);
            }
            if (string.Equals(name, LicenseStrings.bua(744109152)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dwq);
            }
            if (string.Equals(name, LicenseStrings.bua(744109169)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dwr);
            }
            if (string.Equals(name, LicenseStrings.bua(744109057)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dws);
            }
            if (string.Equals(name, LicenseStrings.bua(744109071)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dwt);
            }
            if (string.Equals(name, LicenseStrings.bua(744109085)))
            {
                return Syntax.Func.NewUnary(FunctionsDateTime.dwu);
            }
            if (string.Equals(name, LicenseStrings.bua(744109105)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744109507)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744109524)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744109543)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744109559)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744109445)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744109458)))
            {
                return Syntax.Func.NewUnary(new DateUnaryAdapter9());
            }
            if (string.Equals(name, LicenseStrings.bua(744109474)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744109491)))
            {
                return Syntax.Func.NewBinary(new DateBinaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744109376)))
            {
                // Conditional cases mark functions whose arguments the caller treats differently
                // from the plain Binary and Ternary cases. FunctionsMisc.cja is reached here with
                // three cells and just below with two.
                return Syntax.Func.NewConditionalTernary(new MiscTernaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744109387)))
            {
                return Syntax.Func.NewConditionalBinary(new MiscBinaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744109396)))
            {
                return Syntax.Func.NewConditionalBinary(new MiscBinaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744109410)))
            {
                // The Unpropagated cases set these functions apart from ordinary Unary and Binary
                // ones, so how the caller applies them differs. Coalescing and content-to-text
                // below are among them.
                return Syntax.Func.NewUnpropagatedUnary(new MiscUnaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744109424)))
            {
                return Syntax.Func.NewUnpropagatedUnary(new MiscUnaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744109438)))
            {
                // Registered as UnpropagatedBinary, the only binary function in that case.
                return Syntax.Func.NewUnpropagatedBinary(new CoalesceOperator());
            }
            if (string.Equals(name, LicenseStrings.bua(744109324)))
            {
                return Syntax.Func.NewUnpropagatedUnary(new MiscUnaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744109341)))
            {
                return Syntax.Func.NewUnpropagatedUnary(new MiscUnaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744109352)))
            {
                return Syntax.Func.NewUnpropagatedUnary(new MiscUnaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744109368)))
            {
                // ContentToTextOperator is wrapped as UnpropagatedUnary, so it is handled like the
                // other unpropagated functions rather than like the plain text functions above.
                return Syntax.Func.NewUnpropagatedUnary(new ContentToTextOperator());
            }
            if (string.Equals(name, LicenseStrings.bua(744106695)))
            {
                return Syntax.Func.NewUnpropagatedUnary(new MiscUnaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744106708)))
            {
                return Syntax.Func.NewUnpropagatedUnary(new MiscUnaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744106721)))
            {
                // Back to ordinary Ternary, Unary and Binary wrappers for the remaining
                // FunctionsMisc entries.
                return Syntax.Func.NewTernary(new MiscTernaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744106733)))
            {
                return Syntax.Func.NewTernary(new MiscTernaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744106740)))
            {
                return Syntax.Func.NewTernary(new MiscTernaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744106625)))
            {
                return Syntax.Func.NewUnary(new MiscUnaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744106637)))
            {
                return Syntax.Func.NewUnary(new MiscUnaryAdapter9());
            }
            if (string.Equals(name, LicenseStrings.bua(744106650)))
            {
                return Syntax.Func.NewBinary(new MiscBinaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744106668)))
            {
                return Syntax.Func.NewUnary(new MiscUnaryAdapter10());
            }
            if (string.Equals(name, LicenseStrings.bua(744106684)))
            {
                return Syntax.Func.NewUnary(new MiscUnaryAdapter11());
            }
            if (string.Equals(name, LicenseStrings.bua(744106577)))
            {
                return Syntax.Func.NewUnary(new MiscUnaryAdapter12());
            }
            if (string.Equals(name, LicenseStrings.bua(744106597)))
            {
                // WebFunctions entries begin here. dsy is reached with two cells here and with
                // three through WebTernaryAdapter1.
                return Syntax.Func.NewBinary(new WebBinaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744106613)))
            {
                // WebFunctions.eoq is used directly as a shared binary function value rather than
                // through an adapter.
                return Syntax.Func.NewBinary(WebFunctions.eoq);
            }
            if (string.Equals(name, LicenseStrings.bua(744106498)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744106512)))
            {
                return Syntax.Func.NewTernary(new WebTernaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744106526)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter3());
            }
            if (string.Equals(name, LicenseStrings.bua(744106542)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter4());
            }
            if (string.Equals(name, LicenseStrings.bua(744106558)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter5());
            }
            if (string.Equals(name, LicenseStrings.bua(744106957)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter6());
            }
            if (string.Equals(name, LicenseStrings.bua(744106968)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter7());
            }
            if (string.Equals(name, LicenseStrings.bua(744106987)))
            {
                return Syntax.Func.NewUnary(new WebUnaryAdapter1());
            }
            if (string.Equals(name, LicenseStrings.bua(744106999)))
            {
                return Syntax.Func.NewUnary(new WebUnaryAdapter2());
            }
            if (string.Equals(name, LicenseStrings.bua(744106882)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter8());
            }
            if (string.Equals(name, LicenseStrings.bua(744106898)))
            {
                return Syntax.Func.NewBinary(new WebBinaryAdapter9());
            }
            if (string.Equals(name, LicenseStrings.bua(744106914)))
            {
                // These four names resolve to fixed Func cases that carry no function object. The
                // same static value is returned on every call.
                return Syntax.Func.SystemUnary;
            }
            if (string.Equals(name, LicenseStrings.bua(744106929)))
            {
                return Syntax.Func.EvalUnary;
            }
            if (string.Equals(name, LicenseStrings.bua(744106938)))
            {
                return Syntax.Func.ColumnExistsUnary;
            }
            if (string.Equals(name, LicenseStrings.bua(744106831)))
            {
                return Syntax.Func.MetaDataUnary;
            }
            // Unknown names throw System.Exception with a LicenseStrings.bua prefix and the name.
            // Because ResolveTerm falls through to this method, any identifier that is neither a
            // constant nor a function ends here.
            string message = LicenseStrings.bua(744106844) + name;
            throw new Exception(message);
        }

        /// <summary>
        /// Resolves a bare identifier. Constants take priority, so a name accepted by both
        /// TryGetConstant and ResolveFunction always becomes a constant.
        /// </summary>
        internal static Syntax.Func ResolveTerm(string name)
        {
            // TryGetConstant is called only to test for null. For the clock-based names the cell
            // it computes is discarded here, because the returned Func keeps only the name.
            if (TryGetConstant(name) == null)
            {
                return ResolveFunction(name, null);
            }
            // NewConstantNullary stores the name rather than the cell, so producing the value is
            // left to whoever evaluates the term.
            return Syntax.Func.NewConstantNullary(name);
        }

        /// <summary>
        /// Decimal addition as a two-argument F# closure. Deriving from
        /// OptimizedClosures.FSharpFunc lets InvokeFast call Invoke(left, right) in one step. C#
        /// decimal addition always throws OverflowException past about 7.9e28, for example
        /// decimal.MaxValue + 1.
        /// </summary>
        [Serializable]
        internal sealed class DecimalAddFunction : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<decimal, decimal, decimal>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DecimalAddFunction()
            {
            }
            public override decimal Invoke(decimal left, decimal right)
            {
                return left + right;
            }
        }

        /// <summary>
        /// Adapts DecimalAddFunction to a pair of cells. It unpacks the tuple and calls
        /// ApplyNumericOperator with its own error message, so two numbers are added, tag-1 cells
        /// count as zero, and other tags give an Error cell.
        /// </summary>
        [Serializable]
        internal sealed class NumericAddCellFunction : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            /// <summary>
            /// The decimal closure supplied by ResolveBinaryOperator, kept as a public field and
            /// passed unchanged to ApplyNumericOperator on every Invoke.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<decimal, FSharpFunc<decimal, decimal>> Function;
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumericAddCellFunction(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> function)
            {
                Function = function;
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return ApplyNumericOperator(Function, LicenseStrings.bua(744111216), first, second);
            }
        }

        /// <summary>
        /// Decimal subtraction closure, left minus right. With 10 and 3 it returns 7, and with 3
        /// and 10 it returns -7.
        /// </summary>
        [Serializable]
        internal sealed class DecimalSubtractFunction : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<decimal, decimal, decimal>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DecimalSubtractFunction()
            {
            }
            public override decimal Invoke(decimal left, decimal right)
            {
                return left - right;
            }
        }

        /// <summary>
        /// Cell-pair wrapper for subtraction. It differs from the add wrapper only in the error
        /// message key passed to ApplyNumericOperator.
        /// </summary>
        [Serializable]
        internal sealed class NumericSubtractCellFunction : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<decimal, FSharpFunc<decimal, decimal>> Function;
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumericSubtractCellFunction(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> function)
            {
                Function = function;
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                // Item1 goes first and Item2 second, which keeps the left operand as the minuend.
                return ApplyNumericOperator(Function, LicenseStrings.bua(744111116), first, second);
            }
        }

        /// <summary>
        /// Decimal multiplication closure. Results beyond the decimal range throw
        /// OverflowException, while excess fractional digits are rounded to fit the 28-29
        /// significant digits of decimal.
        /// </summary>
        [Serializable]
        internal sealed class DecimalMultiplyFunction : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<decimal, decimal, decimal>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DecimalMultiplyFunction()
            {
            }
            public override decimal Invoke(decimal left, decimal right)
            {
                return left * right;
            }
        }

        /// <summary>
        /// Cell-pair wrapper for multiplication. A tag-1 operand becomes zero, so any number
        /// multiplied by it gives 0.
        /// </summary>
        [Serializable]
        internal sealed class NumericMultiplyCellFunction : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<decimal, FSharpFunc<decimal, decimal>> Function;
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumericMultiplyCellFunction(FSharpFunc<decimal, FSharpFunc<decimal, decimal>> function)
            {
                Function = function;
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return ApplyNumericOperator(Function, LicenseStrings.bua(744111151), first, second);
            }
        }

        /// <summary>
        /// Division over two cells, checking the divisor first. A tag-1 or zero divisor returns an
        /// Error cell. A numeric dividend divides normally, for example 1 / 3 gives
        /// 0.3333333333333333333333333333. A tag-1 dividend with a non-zero divisor gives Number 0.
        /// Any other dividend gives the second Error message.
        /// </summary>
        [Serializable]
        internal sealed class DivideCellsOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DivideCellsOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                switch (arguments.Item2.Tag)
                {
                    // A tag-1 divisor counts as zero and shares the divide-by-zero error message.
                    case 1:
                        return FSContracts.Cell.NewError(LicenseStrings.bua(744111599));
                    case 4:
                        FSContracts.Cell.Number divisor = (FSContracts.Cell.Number)arguments.Item2;
                        // Decimal division by zero would throw DivideByZeroException, so this test
                        // turns it into an Error cell.
                        if (divisor.Item == 0m)
                        {
                            return FSContracts.Cell.NewError(LicenseStrings.bua(744111599));
                        }
                        switch (arguments.Item1.Tag)
                        {
                            case 4:
                                FSContracts.Cell.Number dividend = (FSContracts.Cell.Number)arguments.Item1;
                                return FSContracts.Cell.NewNumber(dividend.Item / divisor.Item);
                            case 1:
                                // The tag-1 dividend is treated as zero: 0 divided by any non-zero
                                // divisor is 0, so the division is skipped.
                                return FSContracts.Cell.NewNumber(0m);
                        }
                        break;
                }
                // Reached for a divisor that is neither tag 1 nor tag 4, such as Text, and for a
                // non-numeric, non-tag-1 dividend over a valid divisor.
                return FSContracts.Cell.NewError(LicenseStrings.bua(744111566));
            }
        }

        /// <summary>
        /// Text concatenation. Both operands go through Syntax.TextOfCell, so a number or a Boolean
        /// is joined by its text form, and the result is always a Text cell.
        /// </summary>
        [Serializable]
        internal sealed class ConcatTextOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ConcatTextOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                string left = Morph.DataServices.Syntax.TextOfCell(arguments.Item1);
                string right = Morph.DataServices.Syntax.TextOfCell(arguments.Item2);
                return FSContracts.Cell.NewText(left + right);
            }
        }

        /// <summary>
        /// Strict greater-than over two numbers, giving a Boolean cell. If either side is Text (tag
        /// 3) it returns one error message, and for every other mix, including two tag-1 cells, it
        /// returns another.
        /// </summary>
        [Serializable]
        internal sealed class GreaterThanOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal GreaterThanOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell left = arguments.Item1;
                FSContracts.Cell right = arguments.Item2;
                if (left.Tag == 4 && right.Tag == 4)
                {
                    // The right value is read before the left one, but both casts are guarded by
                    // the tag test above, so the order has no effect on the result.
                    decimal rightValue = ((FSContracts.Cell.Number)right).Item;
                    decimal leftValue = ((FSContracts.Cell.Number)left).Item;
                    return FSContracts.Cell.NewBoolean(leftValue > rightValue);
                }
                // Text on either side gets its own error, separate from the general type mismatch
                // below.
                if (left.Tag == 3 || right.Tag == 3)
                {
                    return FSContracts.Cell.NewError(LicenseStrings.bua(744111492));
                }
                return FSContracts.Cell.NewError(LicenseStrings.bua(744111542));
            }
        }

        /// <summary>
        /// Strict less-than, with the same tag rules as GreaterThanOperator: numbers compare, Text
        /// on either side gives one error, and anything else, including two tag-1 cells, gives
        /// another.
        /// </summary>
        [Serializable]
        internal sealed class LessThanOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal LessThanOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell left = arguments.Item1;
                FSContracts.Cell right = arguments.Item2;
                if (left.Tag == 4 && right.Tag == 4)
                {
                    decimal rightValue = ((FSContracts.Cell.Number)right).Item;
                    decimal leftValue = ((FSContracts.Cell.Number)left).Item;
                    return FSContracts.Cell.NewBoolean(leftValue < rightValue);
                }
                if (left.Tag == 3 || right.Tag == 3)
                {
                    return FSContracts.Cell.NewError(LicenseStrings.bua(744111448));
                }
                return FSContracts.Cell.NewError(LicenseStrings.bua(744111370));
            }
        }

        /// <summary>
        /// Greater-or-equal over two numbers. Unlike the strict form, two tag-1 cells compare as
        /// equal and return true. For example, 5 and 5 give true, and 4 and 5 give false.
        /// </summary>
        [Serializable]
        internal sealed class GreaterOrEqualOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal GreaterOrEqualOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell left = arguments.Item1;
                FSContracts.Cell right = arguments.Item2;
                if (left.Tag == 4 && right.Tag == 4)
                {
                    decimal rightValue = ((FSContracts.Cell.Number)right).Item;
                    decimal leftValue = ((FSContracts.Cell.Number)left).Item;
                    return FSContracts.Cell.NewBoolean(leftValue >= rightValue);
                }
                // Two tag-1 operands are treated as equal, so the non-strict comparison holds.
                if (left.Tag == 1 && right.Tag == 1)
                {
                    return FSContracts.Cell.NewBoolean(true);
                }
                if (left.Tag == 3 || right.Tag == 3)
                {
                    return FSContracts.Cell.NewError(LicenseStrings.bua(744111404));
                }
                return FSContracts.Cell.NewError(LicenseStrings.bua(744108769));
            }
        }

        /// <summary>
        /// Less-or-equal, mirroring GreaterOrEqualOperator: numbers compare with &lt;=, two tag-1
        /// cells give true, Text on either side gives one error, and other mixes give another.
        /// </summary>
        [Serializable]
        internal sealed class LessOrEqualOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal LessOrEqualOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell left = arguments.Item1;
                FSContracts.Cell right = arguments.Item2;
                if (left.Tag == 4 && right.Tag == 4)
                {
                    decimal rightValue = ((FSContracts.Cell.Number)right).Item;
                    decimal leftValue = ((FSContracts.Cell.Number)left).Item;
                    return FSContracts.Cell.NewBoolean(leftValue <= rightValue);
                }
                if (left.Tag == 1 && right.Tag == 1)
                {
                    return FSContracts.Cell.NewBoolean(true);
                }
                if (left.Tag == 3 || right.Tag == 3)
                {
                    return FSContracts.Cell.NewError(LicenseStrings.bua(744108674));
                }
                return FSContracts.Cell.NewError(LicenseStrings.bua(744108727));
            }
        }

        /// <summary>
        /// Structural equality for matching tags only: two tag-1 cells are equal, Booleans and
        /// numbers compare by value, and text compares with ordinal, case-sensitive string.Equals.
        /// Different tags, and any tag not listed, including two tag-0 cells, give false rather
        /// than an error.
        /// </summary>
        [Serializable]
        internal sealed class EqualityOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal EqualityOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell left = arguments.Item1;
                FSContracts.Cell right = arguments.Item2;
                switch (left.Tag)
                {
                    case 1:
                        if (right.Tag == 1)
                        {
                            return FSContracts.Cell.NewBoolean(true);
                        }
                        break;
                    case 2:
                        if (right.Tag == 2)
                        {
                            bool rightValue = ((FSContracts.Cell.Boolean)right).Item;
                            bool leftValue = ((FSContracts.Cell.Boolean)left).Item;
                            return FSContracts.Cell.NewBoolean(leftValue == rightValue);
                        }
                        break;
                    case 3:
                        if (right.Tag == 3)
                        {
                            string rightText = ((FSContracts.Cell.Text)right).Item;
                            string leftText = ((FSContracts.Cell.Text)left).Item;
                            // string.Equals here is ordinal, so text that differs only in letter
                            // case compares unequal.
                            return FSContracts.Cell.NewBoolean(string.Equals(leftText, rightText));
                        }
                        break;
                    case 4:
                        if (right.Tag == 4)
                        {
                            decimal rightNumber = ((FSContracts.Cell.Number)right).Item;
                            decimal leftNumber = ((FSContracts.Cell.Number)left).Item;
                            // Decimal equality compares values, not scale, so Number 1.0 and
                            // Number 1 are equal.
                            return FSContracts.Cell.NewBoolean(leftNumber == rightNumber);
                        }
                        break;
                }
                return FSContracts.Cell.NewBoolean(false);
            }
        }

        /// <summary>
        /// The exact complement of EqualityOperator: matching tags compare by value, and every
        /// other pairing, including mixed tags and two tag-0 cells, returns true.
        /// </summary>
        [Serializable]
        internal sealed class InequalityOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal InequalityOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell left = arguments.Item1;
                FSContracts.Cell right = arguments.Item2;
                switch (left.Tag)
                {
                    case 1:
                        if (right.Tag == 1)
                        {
                            return FSContracts.Cell.NewBoolean(false);
                        }
                        break;
                    case 2:
                        if (right.Tag == 2)
                        {
                            bool rightValue = ((FSContracts.Cell.Boolean)right).Item;
                            bool leftValue = ((FSContracts.Cell.Boolean)left).Item;
                            return FSContracts.Cell.NewBoolean(leftValue != rightValue);
                        }
                        break;
                    case 3:
                        if (right.Tag == 3)
                        {
                            string rightText = ((FSContracts.Cell.Text)right).Item;
                            string leftText = ((FSContracts.Cell.Text)left).Item;
                            // Ordinal comparison again, so text that differs only in letter case
                            // counts as different.
                            return FSContracts.Cell.NewBoolean(!string.Equals(leftText, rightText));
                        }
                        break;
                    case 4:
                        if (right.Tag == 4)
                        {
                            decimal rightNumber = ((FSContracts.Cell.Number)right).Item;
                            decimal leftNumber = ((FSContracts.Cell.Number)left).Item;
                            return FSContracts.Cell.NewBoolean(leftNumber != rightNumber);
                        }
                        break;
                }
                return FSContracts.Cell.NewBoolean(true);
            }
        }

        /// <summary>
        /// Boolean or over two already-evaluated Boolean cells. Any non-Boolean operand gives an
        /// Error cell, even when the other side is true.
        /// </summary>
        [Serializable]
        internal sealed class OrOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal OrOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                if (arguments.Item1.Tag == 2 && arguments.Item2.Tag == 2)
                {
                    bool right = ((FSContracts.Cell.Boolean)arguments.Item2).Item;
                    bool left = ((FSContracts.Cell.Boolean)arguments.Item1).Item;
                    // The conditional expression is logical or: a true left gives true, and
                    // otherwise the result is the right value.
                    return FSContracts.Cell.NewBoolean(left ? true : right);
                }
                return FSContracts.Cell.NewError(LicenseStrings.bua(744108632));
            }
        }

        /// <summary>
        /// Boolean and over two already-evaluated Boolean cells. Any non-Boolean operand gives an
        /// Error cell, even when the other side is false.
        /// </summary>
        [Serializable]
        internal sealed class AndOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal AndOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                if (arguments.Item1.Tag == 2 && arguments.Item2.Tag == 2)
                {
                    bool right = ((FSContracts.Cell.Boolean)arguments.Item2).Item;
                    bool left = ((FSContracts.Cell.Boolean)arguments.Item1).Item;
                    // The conditional expression is logical and: a false left gives false, and
                    // otherwise the result is the right value.
                    return FSContracts.Cell.NewBoolean(left ? right : false);
                }
                return FSContracts.Cell.NewError(LicenseStrings.bua(744108669));
            }
        }

        /// <summary>
        /// Unary adapter that forwards the cell to the one-argument FunctionsText.ckf and returns
        /// its result unchanged.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter1 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckf(cell);
            }
        }

        /// <summary>
        /// Binary adapter that unpacks the tuple in order and calls the two-argument overload of
        /// FunctionsText.ckf.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckf(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckg. The three-argument overload of the same name is
        /// reached through TextTernaryAdapter2.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter2 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckg(first, second);
            }
        }

        /// <summary>
        /// Converts any cell to text through Syntax.TextOfCell, then lower-cases it with invariant
        /// culture rules, so the result does not depend on the machine's regional settings.
        /// </summary>
        [Serializable]
        internal sealed class LowerCaseTextOperator : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal LowerCaseTextOperator()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                string text = Morph.DataServices.Syntax.TextOfCell(cell);
                return FSContracts.Cell.NewText(text.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Upper-case counterpart of LowerCaseTextOperator, also culture-invariant and also
        /// producing a Text cell whatever the input tag.
        /// </summary>
        [Serializable]
        internal sealed class UpperCaseTextOperator : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal UpperCaseTextOperator()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                string text = Morph.DataServices.Syntax.TextOfCell(cell);
                return FSContracts.Cell.NewText(text.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Removes leading and trailing white space from the cell's text form and leaves inner
        /// spacing untouched. For example, "  a b  " becomes "a b".
        /// </summary>
        [Serializable]
        internal sealed class TrimTextOperator : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TrimTextOperator()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                string text = Morph.DataServices.Syntax.TextOfCell(cell);
                return FSContracts.Cell.NewText(text.Trim());
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsText.ckj. The same name also has two-argument and
        /// three-argument forms, through TextBinaryAdapter5 and TextTernaryAdapter5.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter2 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckj(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsText.ckk. Binary and ternary forms of the name go through
        /// TextBinaryAdapter6 and TextTernaryAdapter6.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter3 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckk(cell);
            }
        }

        /// <summary>
        /// Ternary adapter that unpacks three cells in order and calls the three-argument
        /// FunctionsText.ckf.
        /// </summary>
        [Serializable]
        internal sealed class TextTernaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextTernaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsText.ckf(first, second, third);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckh. The three-argument overload is reached through
        /// TextTernaryAdapter3.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter3 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckh(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.cki. Its three-argument form, TextTernaryAdapter4, is
        /// registered under two names.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter4 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.cki(first, second);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsText.ckg.
        /// </summary>
        [Serializable]
        internal sealed class TextTernaryAdapter2 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextTernaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsText.ckg(first, second, third);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsText.ckh.
        /// </summary>
        [Serializable]
        internal sealed class TextTernaryAdapter3 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextTernaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsText.ckh(first, second, third);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsText.ckj.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter5 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckj(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsText.ckk.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter6 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckk(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckl. The one-argument form of the name goes through
        /// TextUnaryAdapter4.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter7 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckl(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckm. Its one-argument form goes through
        /// TextUnaryAdapter5.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter8 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckm(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckn. Its one-argument form goes through
        /// TextUnaryAdapter6.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter9 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter9()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckn(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.cko. Its one-argument form goes through
        /// TextUnaryAdapter7.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter10 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter10()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.cko(first, second);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsText.cki. ResolveFunction hands it out
        /// for either of two names.
        /// </summary>
        [Serializable]
        internal sealed class TextTernaryAdapter4 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextTernaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsText.cki(first, second, third);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.ckl.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter4 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckl(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.ckm.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter5 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckm(cell);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckp. Its one-argument form goes through
        /// TextUnaryAdapter8.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter11 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter11()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckp(first, second);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsText.ckj.
        /// </summary>
        [Serializable]
        internal sealed class TextTernaryAdapter5 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextTernaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsText.ckj(first, second, third);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsText.ckk.
        /// </summary>
        [Serializable]
        internal sealed class TextTernaryAdapter6 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextTernaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsText.ckk(first, second, third);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckq. Its one-argument form goes through
        /// TextUnaryAdapter9.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter12 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter12()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckq(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckr. Its one-argument form goes through
        /// TextUnaryAdapter10.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter13 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter13()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckr(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.cks. Its one-argument form goes through
        /// TextUnaryAdapter11.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter14 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter14()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.cks(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.ckn.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter6 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckn(cell);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsText.ckt, the only text name here with no one-argument or
        /// three-argument adapter.
        /// </summary>
        [Serializable]
        internal sealed class TextBinaryAdapter15 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextBinaryAdapter15()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsText.ckt(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.cko.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter7 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.cko(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.ckp.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter8 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckp(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.ckq.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter9 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter9()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckq(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.ckr.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter10 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter10()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.ckr(cell);
            }
        }

        /// <summary>
        /// Curried adapter: given the first cell it returns the function produced by
        /// FunctionsText.eqp, which then takes the second cell. Wrapped with its name by
        /// NewCurriedBinary.
        /// </summary>
        [Serializable]
        internal sealed class CurriedTextAdapter1 : FSharpFunc<FSContracts.Cell, FSharpFunc<FSContracts.Cell, FSContracts.Cell>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedTextAdapter1()
            {
            }
            public override FSharpFunc<FSContracts.Cell, FSContracts.Cell> Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.eqp(cell);
            }
        }

        /// <summary>
        /// Curried adapter over FunctionsText.eqr. Applying it to the first cell returns a one-cell
        /// function for the second argument.
        /// </summary>
        [Serializable]
        internal sealed class CurriedTextAdapter2 : FSharpFunc<FSContracts.Cell, FSharpFunc<FSContracts.Cell, FSContracts.Cell>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedTextAdapter2()
            {
            }
            public override FSharpFunc<FSContracts.Cell, FSContracts.Cell> Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.eqr(cell);
            }
        }

        /// <summary>
        /// Curried adapter over FunctionsText.eqq. The first cell gives back a function that takes
        /// the remaining two cells as a tuple, matching NewCurriedTernary.
        /// </summary>
        [Serializable]
        internal sealed class CurriedTextAdapter3 : FSharpFunc<FSContracts.Cell, FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedTextAdapter3()
            {
            }
            public override FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell> Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.eqq(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsText.cks.
        /// </summary>
        [Serializable]
        internal sealed class TextUnaryAdapter11 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TextUnaryAdapter11()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsText.cks(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjn. Its two-argument form goes through
        /// NumberBinaryAdapter1.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter1 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjn(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjo. Its two-argument form goes through
        /// NumberBinaryAdapter2.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter2 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjo(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjp. Its two-argument form goes through
        /// NumberBinaryAdapter3.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter3 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjp(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjr. The name is skipped in adapter numbering, and its
        /// two-argument form goes through NumberBinaryAdapter5.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter4 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjr(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjs. Its two-argument form goes through
        /// NumberBinaryAdapter6.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter5 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjs(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjq. Its two-argument form goes through
        /// NumberBinaryAdapter4.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter6 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjq(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjt. Its two-argument form goes through
        /// NumberBinaryAdapter7.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter7 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjt(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cju. Its two-argument form goes through
        /// NumberBinaryAdapter8.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter8 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cju(cell);
            }
        }

        /// <summary>
        /// Binary adapter that unpacks two cells in order for the two-argument FunctionsNumber.cjn.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cjn(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsNumber.cjo.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter2 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cjo(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsNumber.cjp.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter3 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cjp(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsNumber.cjq.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter4 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cjq(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsNumber.cjr.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter5 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cjr(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsNumber.cjs.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter6 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cjs(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsNumber.cjt.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter7 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cjt(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjv, which has no multi-argument form here.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter9 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter9()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjv(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjw.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter10 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter10()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjw(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjx.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter11 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter11()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjx(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjy.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter12 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter12()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjy(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cjz.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter13 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter13()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cjz(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cka.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter14 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter14()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cka(cell);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsNumber.cju.
        /// </summary>
        [Serializable]
        internal sealed class NumberBinaryAdapter8 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberBinaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsNumber.cju(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.ckb.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter15 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter15()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.ckb(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.ckc.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter16 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter16()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.ckc(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.ckd.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter17 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter17()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.ckd(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsNumber.cke, the last of the number functions registered by
        /// ResolveFunction.
        /// </summary>
        [Serializable]
        internal sealed class NumberUnaryAdapter18 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NumberUnaryAdapter18()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsNumber.cke(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsDateTime.cib, the name that also has two-argument and
        /// three-argument forms through DateBinaryAdapter1 and DateTernaryAdapter1.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter1 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cib(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsDateTime.cic. Its two-argument form goes through
        /// DateBinaryAdapter2.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter2 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cic(cell);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsDateTime.cib.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cib(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsDateTime.cic.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter2 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cic(first, second);
            }
        }

        /// <summary>
        /// Ternary adapter that unpacks three cells in order for the three-argument
        /// FunctionsDateTime.cib.
        /// </summary>
        [Serializable]
        internal sealed class DateTernaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateTernaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsDateTime.cib(first, second, third);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsDateTime.cid. Its one-argument form goes through
        /// DateUnaryAdapter3.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter3 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cid(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsDateTime.cie. Its one-argument form goes through
        /// DateUnaryAdapter4.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter4 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cie(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsDateTime.cid.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter3 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cid(cell);
            }
        }

        /// <summary>
        /// Binary adapter for FunctionsDateTime.cif. Its one-argument form goes through
        /// DateUnaryAdapter5.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter5 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cif(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsDateTime.cie.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter4 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cie(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsDateTime.cif.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter5 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cif(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsDateTime.cig. Its two-argument form goes through
        /// DateBinaryAdapter6.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter6 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cig(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsDateTime.cih. Its two-argument form goes through
        /// DateBinaryAdapter7.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter7 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cih(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsDateTime.cii. Its two-argument form goes through
        /// DateBinaryAdapter8.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter8 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cii(cell);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsDateTime.cig.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter6 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cig(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsDateTime.cij, which has no multi-argument form here.
        /// </summary>
        [Serializable]
        internal sealed class DateUnaryAdapter9 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateUnaryAdapter9()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsDateTime.cij(cell);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsDateTime.cih.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter7 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cih(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsDateTime.cii.
        /// </summary>
        [Serializable]
        internal sealed class DateBinaryAdapter8 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DateBinaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsDateTime.cii(first, second);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsMisc.cja. ResolveFunction wraps it with
        /// NewConditionalTernary rather than the plain ternary case.
        /// </summary>
        [Serializable]
        internal sealed class MiscTernaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscTernaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsMisc.cja(first, second, third);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsMisc.cja, wrapped with
        /// NewConditionalBinary.
        /// </summary>
        [Serializable]
        internal sealed class MiscBinaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscBinaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsMisc.cja(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsMisc.cjb, also wrapped with
        /// NewConditionalBinary, while the three-argument form of cjb through MiscTernaryAdapter2
        /// is a plain ternary.
        /// </summary>
        [Serializable]
        internal sealed class MiscBinaryAdapter2 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscBinaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsMisc.cjb(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsMisc.cja, registered as UnpropagatedUnary.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter1 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cja(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsMisc.cjb, registered as UnpropagatedUnary.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter2 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjb(cell);
            }
        }

        /// <summary>
        /// Returns the second cell when the first has tag 0, and the first cell otherwise. No new
        /// cell is built, and the chosen argument is returned as the same object. For example, a
        /// tag-0 first cell with Number 5 gives that Number 5 cell, while Text "a" with Number 5
        /// gives the Text cell.
        /// </summary>
        [Serializable]
        internal sealed class CoalesceOperator : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CoalesceOperator()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                // Only tag 0 triggers the fallback, so a tag-1 or Error first cell is returned as
                // is.
                if (first.Tag == 0)
                {
                    return second;
                }
                return first;
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsMisc.cjc, registered as UnpropagatedUnary.
        /// The three-argument form goes through MiscTernaryAdapter3.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter3 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjc(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument FunctionsMisc.cjd, registered as UnpropagatedUnary.
        /// Binary and ternary forms exist through MiscBinaryAdapter3 and MiscTernaryAdapter4.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter4 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjd(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cje, registered as UnpropagatedUnary.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter5 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cje(cell);
            }
        }

        /// <summary>
        /// Wraps the cell's Content string in a Text cell, so the result is Text whatever the input
        /// tag. It is registered as UnpropagatedUnary.
        /// </summary>
        [Serializable]
        internal sealed class ContentToTextOperator : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ContentToTextOperator()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FSContracts.Cell.NewText(cell.Content);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cjg, registered as UnpropagatedUnary.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter6 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjg(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cjh, registered as UnpropagatedUnary.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter7 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjh(cell);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsMisc.cjb, wrapped as a plain ternary.
        /// </summary>
        [Serializable]
        internal sealed class MiscTernaryAdapter2 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscTernaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsMisc.cjb(first, second, third);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsMisc.cjc.
        /// </summary>
        [Serializable]
        internal sealed class MiscTernaryAdapter3 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscTernaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsMisc.cjc(first, second, third);
            }
        }

        /// <summary>
        /// Ternary adapter for the three-argument FunctionsMisc.cjd.
        /// </summary>
        [Serializable]
        internal sealed class MiscTernaryAdapter4 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscTernaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return FunctionsMisc.cjd(first, second, third);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cji, registered with the ordinary Unary case.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter8 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cji(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cjj, registered with the ordinary Unary case.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter9 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter9()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjj(cell);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument FunctionsMisc.cjd, registered with the ordinary
        /// Binary case.
        /// </summary>
        [Serializable]
        internal sealed class MiscBinaryAdapter3 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscBinaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return FunctionsMisc.cjd(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cjk.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter10 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter10()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjk(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cjl.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter11 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter11()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjl(cell);
            }
        }

        /// <summary>
        /// Unary adapter for FunctionsMisc.cjm, the last misc entry before the web functions.
        /// </summary>
        [Serializable]
        internal sealed class MiscUnaryAdapter12 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal MiscUnaryAdapter12()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return FunctionsMisc.cjm(cell);
            }
        }

        /// <summary>
        /// Binary adapter for the two-argument WebFunctions.dsy. Its three-argument form goes
        /// through WebTernaryAdapter1.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dsy(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dsz. Its one-argument form goes through
        /// WebUnaryAdapter1.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter2 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dsz(first, second);
            }
        }

        /// <summary>
        /// Ternary adapter that unpacks three cells in order for the three-argument
        /// WebFunctions.dsy.
        /// </summary>
        [Serializable]
        internal sealed class WebTernaryAdapter1 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebTernaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                FSContracts.Cell third = arguments.Item3;
                return WebFunctions.dsy(first, second, third);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dta. Its one-argument form goes through
        /// WebUnaryAdapter2.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter3 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter3()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dta(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dtb.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter4 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter4()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dtb(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dtc.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter5 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter5()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dtc(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dtd.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter6 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter6()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dtd(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dte.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter7 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter7()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dte(first, second);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument WebFunctions.dsz.
        /// </summary>
        [Serializable]
        internal sealed class WebUnaryAdapter1 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebUnaryAdapter1()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return WebFunctions.dsz(cell);
            }
        }

        /// <summary>
        /// Unary adapter for the one-argument WebFunctions.dta.
        /// </summary>
        [Serializable]
        internal sealed class WebUnaryAdapter2 : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebUnaryAdapter2()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                return WebFunctions.dta(cell);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dtf.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter8 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter8()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dtf(first, second);
            }
        }

        /// <summary>
        /// Binary adapter for WebFunctions.dtg, the last adapter that ResolveFunction hands out.
        /// </summary>
        [Serializable]
        internal sealed class WebBinaryAdapter9 : FSharpFunc<Tuple<FSContracts.Cell, FSContracts.Cell>, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal WebBinaryAdapter9()
            {
            }
            public override FSContracts.Cell Invoke(Tuple<FSContracts.Cell, FSContracts.Cell> arguments)
            {
                FSContracts.Cell first = arguments.Item1;
                FSContracts.Cell second = arguments.Item2;
                return WebFunctions.dtg(first, second);
            }
        }

        /// <summary>
        /// The prefix not returned by ResolveUnaryOperator. A Boolean cell (tag 2) is inverted, so
        /// true gives false. Any other tag, including tag 1, gives an Error cell rather than a
        /// Boolean.
        /// </summary>
        [Serializable]
        internal sealed class LogicalNotOperator : FSharpFunc<FSContracts.Cell, FSContracts.Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal LogicalNotOperator()
            {
            }
            public override FSContracts.Cell Invoke(FSContracts.Cell cell)
            {
                if (cell.Tag == 2)
                {
                    FSContracts.Cell.Boolean boolean = (FSContracts.Cell.Boolean)cell;
                    bool value = !boolean.Item;
                    return FSContracts.Cell.NewBoolean(value);
                }
                return FSContracts.Cell.NewError(LicenseStrings.bua(744108577));
            }
        }
    }
}

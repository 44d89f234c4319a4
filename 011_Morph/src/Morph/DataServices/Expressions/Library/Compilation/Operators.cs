/*
 * Builds LINQ expression trees for spreadsheet-style cell operators: arithmetic, comparisons,
 * boolean logic, negation and IF. Each public method takes cell-valued expressions and returns one
 * cell-valued expression that checks the argument kinds at run time, then wraps a number, boolean
 * or error result through CellExpressions. Branches go to CommonExpressions.Condition as F# Lazy
 * values built by Thunk, so each branch's subtree is only built if Condition forces it. The four
 * arithmetic operators share ApplyNumericOperation, which takes a curried builder (AddNumbers and
 * the others) plus an error message.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using System.Linq.Expressions;
using Morph.DataServices.Expressions.Library.Compilation;
using CompilationMappingAttribute = Microsoft.FSharp.Core.CompilationMappingAttribute;
using SourceConstructFlags = Microsoft.FSharp.Core.SourceConstructFlags;
using CommonExpressions = Morph.DataServices.Expressions.Library.Compilation.CompileHelpers.CommonExpressions;
using CellExpressions = Morph.DataServices.Expressions.Library.Compilation.CompileHelpers.CellExpressions;

namespace Morph.DataServices.Expressions.Library.Compilation
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Operators
    {
        /// <summary>
        /// Adapts a C# factory into the F# unit-to-Expression function that LazyExtensions.Create
        /// needs; every lazy branch in this class is made this way.
        /// </summary>
        private static FSharpFunc<Unit, Expression> Thunk(Func<Expression> create) {
            return FuncConvert.FromFunc(create);
        }

        /// <summary>
        /// Curried F# function of two already-unwrapped decimal expressions; ApplyNumericOperation
        /// calls it through InvokeFast with both arguments at once.
        /// </summary>
        private static readonly FSharpFunc<Expression, FSharpFunc<Expression, Expression>> AddNumbers =
            FuncConvert.FromFunc<Expression, Expression, Expression>(
                (a, b) => CellExpressions.NewNumber(Expression.Add(a, b))
            );

        private static readonly FSharpFunc<Expression, FSharpFunc<Expression, Expression>> SubtractNumbers =
            FuncConvert.FromFunc<Expression, Expression, Expression>(
                (a, b) => CellExpressions.NewNumber(Expression.Subtract(a, b))
            );

        private static readonly FSharpFunc<Expression, FSharpFunc<Expression, Expression>> MultiplyNumbers =
            FuncConvert.FromFunc<Expression, Expression, Expression>(
                (a, b) => CellExpressions.NewNumber(Expression.Multiply(a, b))
            );

        /// <summary>
        /// Unlike the other three builders, this one guards its own result: decimal division by
        /// zero throws at run time, so a zero divisor is routed to an error cell instead of
        /// reaching Expression.Divide.
        /// </summary>
        private static readonly FSharpFunc<Expression, FSharpFunc<Expression, Expression>> DivideNumbers =
            FuncConvert.FromFunc<Expression, Expression, Expression>(
                (a, b) => {
                    // Compares against a decimal constant, so b must already be the unwrapped
                    // decimal. ApplyNumericOperation has replaced a nothing argument with 0 by
                    // this point, so divide(7, nothing) also lands in the error branch.
                    Expression divisorIsZero = Expression.Equal(b, Expression.Constant(0M));
                    Lazy<Expression> divideResult = LazyExtensions.Create(Thunk(
                        () => CellExpressions.NewNumber(Expression.Divide(a, b))
                    ));
                    Lazy<Expression> divideByZeroError = LazyExtensions.Create(Thunk(
                        () => CellExpressions.NewError(FormatStringSource.awh(-1288340318))
                    ));
                    // Note the branch order: the error is the true branch, because the test asks
                    // whether the divisor is zero.
                    return CommonExpressions.Condition(divisorIsZero, divideByZeroError, divideResult);
                }
            );

        // ----------------------------------------
        // operators
        // ----------------------------------------
        internal static Expression ApplyNumericOperation(
                FSharpFunc<Expression, FSharpFunc<Expression, Expression>> operationExpressionFunc,
                string errorText, Expression arg1, Expression arg2) {
            // Each test is built once and reused both in the combined validity check and in the
            // per-argument choice of value below.
            var arg1IsNumber = CellExpressions.IsNumber(arg1);
            var arg2IsNumber = CellExpressions.IsNumber(arg2);
            var arg1IsNothing = CellExpressions.IsNothing(arg1);
            var arg2IsNothing = CellExpressions.IsNothing(arg2);
            // True when each argument is a number or nothing. For example, add(nothing, 5) passes,
            // while add("a", 5) fails and yields the text error.
            var bothArgsHaveValue =
                CommonExpressions.And(
                    CommonExpressions.Or(arg1IsNothing, arg1IsNumber),
                    CommonExpressions.Or(arg2IsNothing, arg2IsNumber)
                );
            // The caller-supplied message is used only when an argument is neither number nor
            // nothing; divide-by-zero errors come from DivideNumbers instead.
            Lazy<Expression> textCond = LazyExtensions.Create(Thunk(() => CellExpressions.NewError(errorText)));
            return CommonExpressions.Condition(
                bothArgsHaveValue,
                // check no problems with arg types
                // might still be a divide by zero problem to catch
                LazyExtensions.Create(Thunk(
                    () => {
                        // One Lazy is shared by both conditions below. An F# Lazy caches its
                        // value, so both branches reuse the same constant node.
                        Lazy<Expression> zero = LazyExtensions.Create(Thunk(() => Expression.Constant(0M)));
                        // Each argument becomes either its decimal value or 0 when it is nothing.
                        // For add(nothing, 5) this gives 0 + 5, wrapped as a number cell holding
                        // 5.
                        return FSharpFunc<Expression, Expression>.InvokeFast(
                            operationExpressionFunc,
                            CommonExpressions.Condition(
                                arg1IsNumber,
                                LazyExtensions.Create(Thunk(() => CellExpressions.Number(arg1))),
                                // else
                                // argument one is nothing
                                zero
                            ),
                            CommonExpressions.Condition(
                                arg2IsNumber,
                                LazyExtensions.Create(Thunk(() => CellExpressions.Number(arg2))),
                                // else
                                // argument two is nothing
                                zero
                            )
                        );
                    }
                )),
                textCond
            );
        }

        /// <summary>
        /// The thin wrappers below differ only in the builder and the error text passed on.
        /// </summary>
        public static Expression add(Expression arg1, Expression arg2) {
            return ApplyNumericOperation(
                AddNumbers,
                "Add must be applied to numerical values",
                arg1, arg2
            );
        }

        public static Expression subtract(Expression arg1, Expression arg2) {
            return ApplyNumericOperation(
                SubtractNumbers,
                "Cannot subtract text values - use ADD instead",
                arg1, arg2
            );
        }

        public static Expression multiply(Expression arg1, Expression arg2) {
            return ApplyNumericOperation(
                MultiplyNumbers,
                "Can only multiple numbers",
                arg1, arg2
            );
        }

        /// <summary>
        /// Besides the shared type check, division adds the zero-divisor check inside
        /// DivideNumbers.
        /// </summary>
        public static Expression divide(Expression arg1, Expression arg2) {
            return ApplyNumericOperation(
                DivideNumbers,
                "Only numbers can be divided",
                arg1, arg2
            );
        }
        // ------------------------------------------------

        public static Expression greater(Expression arg1, Expression arg2) {
            // Unlike the arithmetic operators, nothing is not treated as 0 here. Only two numbers
            // compare; anything else goes to the error branch.
            var arg1IsNumber = CellExpressions.IsNumber(arg1);
            var arg2IsNumber = CellExpressions.IsNumber(arg2);
            // Picks the message: if either side is text, a text-specific error, otherwise the
            // general number-only error. For example, greater(nothing, 3) gets the general one.
            Lazy<Expression> textExpr = LazyExtensions.Create(Thunk(
                () => CommonExpressions.Condition(
                    CommonExpressions.Or(CellExpressions.IsText(arg1), CellExpressions.IsText(arg2)),
                    LazyExtensions.Create(Thunk(
                        () => CellExpressions.NewError("Cannot use greater with text arguments")
                    )),
                    LazyExtensions.Create(Thunk(
                        () => CellExpressions.NewError(
                            "GREATER can only be applied to number arguments"
                        )
                    ))
                )
            ));
            return CommonExpressions.Condition(
                CommonExpressions.And(arg1IsNumber, arg2IsNumber),
                LazyExtensions.Create(Thunk(
                    () => {
                        // Number unwraps each cell to its decimal, and the comparison's bool
                        // result is wrapped back as a boolean cell.
                        Expression newExpr = Expression.GreaterThan(
                            CellExpressions.Number(arg1),
                            CellExpressions.Number(arg2)
                        );
                        return CellExpressions.NewBoolean(newExpr);
                    }
                )),
                // else
                textExpr);
        }

        /// <summary>
        /// Same shape as greater, except the text-versus-other error choice is built inside the
        /// else thunk rather than beforehand.
        /// </summary>
        public static Expression less(Expression arg1, Expression arg2) {
            var arg1IsNumber = CellExpressions.IsNumber(arg1);
            var arg2IsNumber = CellExpressions.IsNumber(arg2);
            return CommonExpressions.Condition(
                CommonExpressions.And(arg1IsNumber, arg2IsNumber),
                LazyExtensions.Create(Thunk(
                    () => {
                        Expression newExpr = Expression.LessThan(
                            CellExpressions.Number(arg1),
                            CellExpressions.Number(arg2)
                        );
                        return CellExpressions.NewBoolean(newExpr);
                    }
                )),
                // else
                LazyExtensions.Create(Thunk(() => {
                    // if either one of these is text then return error
                    var arg1IsText = CellExpressions.IsText(arg1);
                    var arg2IsText = CellExpressions.IsText(arg2);
                    // Text on either side gives the text-specific message; any other non-number
                    // pair, such as a boolean or nothing, gives the general one.
                    return CommonExpressions.Condition(
                        CommonExpressions.Or(arg1IsText, arg2IsText),
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewError("Cannot use less with text arguments")
                        )),
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewError(
                                "LESS can only be applied to number arguments"
                            )
                        ))
                    );
                }
            )));
        }

        // ----------------------------------------
        public static Expression greaterEqual(Expression arg1, Expression arg2) {
            // Two numbers compare normally. When both arguments are nothing the result is TRUE.
            // One nothing with one number, such as greaterEqual(nothing, 3), falls through to
            // errorResult with the general message.
            var arg1IsNumber = CellExpressions.IsNumber(arg1);
            var arg2IsNumber = CellExpressions.IsNumber(arg2);
            return CommonExpressions.Condition(
                CommonExpressions.And(arg1IsNumber, arg2IsNumber),
                LazyExtensions.Create(Thunk(
                    () => CellExpressions.NewBoolean(
                        Expression.GreaterThanOrEqual(
                            CellExpressions.Number(arg1),
                            CellExpressions.Number(arg2)
                        )
                    )
                )),
                LazyExtensions.Create(Thunk(
                    () => {
                        // Built only after the number check fails, and only forced if the
                        // both-nothing test also fails.
                        Lazy<Expression> errorResult = LazyExtensions.Create(Thunk(
                            () => CommonExpressions.Condition(
                                CommonExpressions.Or(CellExpressions.IsText(arg1), CellExpressions.IsText(arg2)),
                                LazyExtensions.Create(Thunk(
                                    () => CellExpressions.NewError(FormatStringSource.awh(-1288340458))
                                )),
                                LazyExtensions.Create(Thunk(
                                    () => CellExpressions.NewError(
                                        "GREATEREQUAL can only be applied to number arguments"
                                    )
                                ))
                            )
                        ));
                        // Two empty cells count as equal, so greater-or-equal holds for them.
                        return CommonExpressions.Condition(
                            CommonExpressions.And(CellExpressions.IsNothing(arg1), CellExpressions.IsNothing(arg2)),
                            LazyExtensions.Create(Thunk(() => {
                                Expression returnExpr = Expression.Constant(true);
                                return CellExpressions.NewBoolean(returnExpr);
                            }
                        )),
                        errorResult);
                    }
                ))
            );
        }

        /// <summary>
        /// Mirrors greaterEqual with the opposite comparison: numbers compare, two nothings give
        /// TRUE, and any other mix is an error.
        /// </summary>
        public static Expression lessEqual(Expression arg1, Expression arg2) {
            return CommonExpressions.Condition(
                CommonExpressions.And(CellExpressions.IsNumber(arg1), CellExpressions.IsNumber(arg2)),
                LazyExtensions.Create(Thunk(
                    () => CellExpressions.NewBoolean(
                        Expression.LessThanOrEqual(
                            CellExpressions.Number(arg1),
                            CellExpressions.Number(arg2)
                        )
                    )
                )),
                LazyExtensions.Create(Thunk(
                    () => {
                        Lazy<Expression> errorResult = LazyExtensions.Create(Thunk(
                            () => CommonExpressions.Condition(
                                CommonExpressions.Or(CellExpressions.IsText(arg1), CellExpressions.IsText(arg2)),
                                LazyExtensions.Create(Thunk(
                                    () => CellExpressions.NewError(FormatStringSource.awh(-1288340276))
                                )),
                                LazyExtensions.Create(Thunk(
                                    () => CellExpressions.NewError(
                                        "LESSEQUAL can only be applied to number arguments"
                                    )
                                ))
                            )
                        ));
                        // Same rule as greaterEqual: two nothing arguments satisfy less-or-equal.
                        return CommonExpressions.Condition(
                            CommonExpressions.And(CellExpressions.IsNothing(arg1), CellExpressions.IsNothing(arg2)),
                            LazyExtensions.Create(Thunk(() => {
                                Expression returnExpr = Expression.Constant(true);
                                return CellExpressions.NewBoolean(returnExpr);
                            }
                        )),
                        errorResult);
                    }
                ))
            );
        }

        /// <summary>
        /// Both arguments must be boolean cells; a number, text or nothing on either side gives the
        /// OR error rather than a result.
        /// </summary>
        public static Expression Or(Expression arg1, Expression arg2) {
            // The unwrapped booleans are combined with CommonExpressions.Or, the same helper used
            // for the type tests elsewhere in this class.
            return CommonExpressions.Condition(
                        CommonExpressions.And(CellExpressions.IsBoolean(arg1), CellExpressions.IsBoolean(arg2)),
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewBoolean(
                                CommonExpressions.Or(
                                    CellExpressions.Boolean(arg1), 
                                    CellExpressions.Boolean(arg2)
                                )
                            )
                        )), 
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewError(
                                "OR can only be applied to TRUE/FALSE"
                            )
                        ))
                    );
        }

        /// <summary>
        /// Same rule as Or: both sides must be boolean cells, otherwise the AND error is returned.
        /// </summary>
        public static Expression And(Expression arg1, Expression arg2) {
            return CommonExpressions.Condition(
                        CommonExpressions.And(CellExpressions.IsBoolean(arg1), CellExpressions.IsBoolean(arg2)),
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewBoolean(
                                CommonExpressions.And(
                                    CellExpressions.Boolean(arg1), 
                                    CellExpressions.Boolean(arg2)
                                )
                            )
                        )),
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewError(
                                "AND can only be applied to TRUE/FALSE"
                            )
                        ))
                    );
        }

        /// <summary>
        /// Only a boolean cell is accepted; nothing is not treated as FALSE here.
        /// </summary>
        public static Expression Not(Expression arg) {
            return CommonExpressions.Condition(
                        CellExpressions.IsBoolean(arg),
                        LazyExtensions.Create(Thunk(
                            () => {
                                var argBoolean = CellExpressions.Boolean(arg);
                                var newExpr = Expression.Not(argBoolean);
                                return CellExpressions.NewBoolean(newExpr);
                            }
                        )),
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewError(
                                "NOT can only be applied to a TRUE/FALSE argument"
                            )
                        ))
                    );
        }

        /// <summary>
        /// A number is negated, nothing gives the number 0 (consistent with arithmetic treating
        /// nothing as 0), and any other kind gives an error.
        /// </summary>
        public static Expression unaryMinus(Expression arg) {
            // The nothing test sits inside the else branch, so it is only built when the argument
            // is not a number.
            return CommonExpressions.Condition(
                        CellExpressions.IsNumber(arg),
                        LazyExtensions.Create(Thunk(() => {
                                var argNumber = CellExpressions.Number(arg);
                                var newExpr = Expression.Negate(argNumber);
                                return CellExpressions.NewNumber(newExpr);
                            }
                        )),
                        LazyExtensions.Create(Thunk(
                            () => CommonExpressions.Condition(
                                CellExpressions.IsNothing(arg),
                                LazyExtensions.Create(Thunk(() => CellExpressions.NewNumber(Expression.Constant(0M)))),
                                LazyExtensions.Create(Thunk(() => CellExpressions.NewError(FormatStringSource.awh(-1288339487))))
                            )
                        ))
                    );
        }

        /// <summary>
        /// The condition must be a boolean cell; otherwise, including when it is nothing, the
        /// result is an error and neither branch is used.
        /// </summary>
        public static Expression If(Expression conditionExpr, Expression trueExpr, Expression falseExpr) {
            // trueExpr and falseExpr are already built, so the thunks only wrap them. The cell
            // result is whichever branch the unwrapped boolean selects at run time.
            return CommonExpressions.Condition(
                        CellExpressions.IsBoolean(conditionExpr),
                        LazyExtensions.Create(Thunk(
                            () => CommonExpressions.Condition(
                                CellExpressions.Boolean(conditionExpr),
                                LazyExtensions.Create(Thunk(() => trueExpr)),
                                LazyExtensions.Create(Thunk(() => falseExpr))
                            )
                        )),
                        LazyExtensions.Create(Thunk(
                            () => CellExpressions.NewError(
                                "A TRUE/FALSE condition must be provided to an IF function"
                            )
                        ))
                    );
        }
    }
}

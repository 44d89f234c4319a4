/*
 * Walks a parsed formula and rejects any call to a function listed in
 * FunctionTable.constantLastArgumentFunctions whose last argument is not a constant number. visit
 * checks the statement list through VisitStatements and VisitStatement, then the result node, and
 * both paths reach visitAST, which descends through operation arguments. Every step is chained
 * with result.Bind, so the first error found stops the walk and is returned with the location of
 * the offending call. On success an equivalent formula is rebuilt from the visited parts.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using static Morph.FSContracts.Helper;
using static Morph.FSContracts.Result;
using Morph.DataServices.Expressions.Library;
using Morph.DataServices.Expressions.Parsing;
using System;
using System.Linq;

namespace Morph.DataServices.Expressions.Optimization
{
    public static class InvalidFunctionUsageVisitor
    {

        /// <summary>
        /// Returns true only for a listed function whose last argument is not a constant number,
        /// and unlisted functions are never invalid. For example, a listed name with last argument
        /// 3 gives false, and the same name with a variable as its last argument gives true.
        /// </summary>
        internal static bool IsInvalidLastArgument(string functionName, AstNode lastArgument)
        {
            if (FunctionTable.constantLastArgumentFunctions.Contains(functionName))
            {
                // just the constant exclusion
                if (lastArgument.IsConstNum)
                {
                    return false;
                }
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Arguments are checked before the call itself, so an error nested deeper inside the
        /// arguments is reported ahead of one on the enclosing call. On success the original node
        /// is returned, not one rebuilt from the visited arguments.
        /// </summary>
        public static FSharpResult<AstNodeInfo, FormulaErrorInfo<InvalidFunctionUsageError>> visitAST(AstNodeInfo ast)
        {
            switch (ast.node)
            {
                // The length guard keeps calls without arguments out of this branch, so
                // args[args.Length - 1] below never reads index -1. Such calls fall through to the
                // final Ok.
                case AstNode.RegularOperationCall operation when operation._arguments.Length > 0:
                    var op = operation._operationInfo;
                    var operationArgs = operation._arguments;

                    return result.Bind(oksOrFirstErrorSeq(operationArgs.Select(visitAST)),
                        FuncConvert.FromFunc(delegate (AstNodeInfo[] args)
                        {
                            switch (op.operationType)
                            {
                                // Only function-type operations are checked here. Any other
                                // operation type, or a function whose last argument passes, falls
                                // through to Ok.
                                case OperationType.FunctionType functionType when IsInvalidLastArgument(functionType.item, args[args.Length - 1].node):
                                    string op_name = functionType.item;
                                    InvalidFunctionUsageError err = InvalidFunctionUsageError.NewFunctionCallWithNonConstantLastParameter(op_name);
                                    // The error carries ast.formulaLocation, the location of the offending
                                    // call rather than its argument.
                                    return FSharpResult<AstNodeInfo, FormulaErrorInfo<InvalidFunctionUsageError>>.NewError(new FormulaErrorInfo<InvalidFunctionUsageError>(err, ast.formulaLocation));
                            }
                            return FSharpResult<AstNodeInfo, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(ast);
                        }));

                case AstNode.SpecialOperationCall special:
                    AstNodeInfo astInfo = special.item2;
                    // Only item2 is checked, and the node comes back unchanged once it passes.
                    return result.Bind(visitAST(astInfo),
                        FuncConvert.FromFunc((AstNodeInfo a) => FSharpResult<AstNodeInfo, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(ast)));
            }
            // Nodes other than the two call kinds have no children checked here and pass as they
            // are.
            return FSharpResult<AstNodeInfo, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(ast);
        }

        internal static FSharpResult<Statement, FormulaErrorInfo<InvalidFunctionUsageError>> VisitStatement(Statement stmt)
        {
            // For Assume, the validation expression is checked before the error message
            // expression, and a failure in the first skips the second.
            if (stmt is Statement.Assume)
            {
                Statement.Assume a = (Statement.Assume)stmt;
                AstNodeInfo expressionToValidate = a._expressionToValidate;
                AstNodeInfo errorMessageExpr = a._errorMessageExpr;

                return result.Bind(visitAST(expressionToValidate), FuncConvert.FromFunc((AstNodeInfo validExpr) 
                    => result.Bind(visitAST(errorMessageExpr), FuncConvert.FromFunc((AstNodeInfo errorExpr) 
                        => FSharpResult<Statement, FormulaErrorInfo<InvalidFunctionUsageError>>
                        .NewOk(Statement.NewAssume(validExpr, errorExpr))))));
            }
            else
            {
                // Any statement that is not Assume is cast to Assign, so a statement of some other
                // case would throw InvalidCastException here.
                Statement.Assign b = (Statement.Assign)stmt;
                string variableName = b._variableName;
                AstNodeInfo assignExpr = b._assignExpr;

                return result.Bind(visitAST(assignExpr),
                    FuncConvert.FromFunc((AstNodeInfo a) => FSharpResult<Statement, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(Statement.NewAssign(variableName, a))));
            }
        }

        internal static FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>> VisitStatements(FSharpList<Statement> stmts)
        {
            // Once the state is an error, Bind passes it on unchanged, so later statements are not
            // visited and the first error wins. Cons prepends each visited statement, so [s1, s2,
            // s3] accumulates as [s3, s2, s1] until the final reverse.
            FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>> folder(FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>> state, Statement stmt) =>
                result.Bind(state, FuncConvert.FromFunc((FSharpList<Statement> processed) => result.Bind(VisitStatement(stmt),
                    FuncConvert.FromFunc((Statement visited) => FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(FSharpList<Statement>.Cons(visited, processed))))));

            var stmtResult = ListModule.Fold(
                FuncConvert.FromFunc<FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>>, Statement, FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>>>(folder),
                FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(FSharpList<Statement>.Empty),
                stmts);
            
            //Let's reverse the statements, so they are in order, instead of just using the "rev"/reve" form of the Fold function above
            return result.Bind(stmtResult,
                FuncConvert.FromFunc((FSharpList<Statement> stmtsInReverse) => FSharpResult<FSharpList<Statement>, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(ListModule.Reverse(stmtsInReverse))));
        }

        public static FSharpResult<ParsedFormula, FormulaErrorInfo<InvalidFunctionUsageError>> visit(ParsedFormula formula)
        {
            // Statements are checked before the result node, so an error in a statement is
            // reported even when the result node is also invalid.
            return result.Bind(VisitStatements(formula.statementList),
                FuncConvert.FromFunc((FSharpList<Statement> stmts) => result.Bind(visitAST(formula.resultNode),
                    FuncConvert.FromFunc((AstNodeInfo ast) => FSharpResult<ParsedFormula, FormulaErrorInfo<InvalidFunctionUsageError>>.NewOk(new ParsedFormula(stmts, ast))))));
        }
    }
}

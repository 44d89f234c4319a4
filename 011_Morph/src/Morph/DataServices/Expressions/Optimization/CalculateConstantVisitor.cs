using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Lexing;
using Morph.DataServices.Expressions.Library;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.DataServices.Expressions.Parsing;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Optimization
{
    /// <summary>
    /// Resolves what the context knows before any row is read: parameters become their values,
    /// the special calls (system, metadata, columnExists, eval) become values or regular calls, and
    /// a call of a constant operation whose arguments are all values is evaluated now. The meta
    /// info tells the parameters, fields, variables and nested formulas met on the way.
    /// </summary>
    public static class CalculateConstantVisitor
    {
        private sealed class Failure : Exception
        {
            internal readonly FormulaErrorInfo<OptimizationError> Error;
            internal Failure(OptimizationError error, FormulaLocation location) { Error = new FormulaErrorInfo<OptimizationError>(error, location); }
        }

        private static AstNodeInfo Value(Cell cell, FormulaLocation location) => new AstNodeInfo(AstNode.NewArgument(cell), location);

        private static FormulaMetaInfo NotDeterministic(FormulaMetaInfo m) =>
            new FormulaMetaInfo(m.parameterNames, m.fieldNames, m.declaredVariables, m.usedVariables, m.nestedFormulas, m.hasNestedFormula, m.isConstant, false, m.warnings);

        /// <summary>
        /// Visits one node. Statements of an evaluated nested formula are added to hoisted, to run
        /// before the statement that holds the call.
        /// </summary>
        private static AstNodeInfo Visit(FormulaContext context, AstNodeInfo ast, List<Statement> hoisted, ref FormulaMetaInfo meta)
        {
            var location = ast.formulaLocation;
            switch (ast.node)
            {
                case AstNode.RefField refField:
                    meta = FormulaMetaInfoModule.merge(meta, FormulaMetaInfoModule.fromField(refField._fieldName));
                    return ast;

                case AstNode.Variable variable:
                    meta = FormulaMetaInfoModule.merge(meta, FormulaMetaInfoModule.fromUsedVariable(variable._variableName));
                    return ast;

                case AstNode.RefParam refParam:
                {
                    var name = refParam._paramName;
                    meta = FormulaMetaInfoModule.merge(meta, FormulaMetaInfoModule.fromParameter(name));
                    var found = MapModule.TryFind(name, context.contextParameters);
                    if (found == null) throw new Failure(OptimizationError.NewCannotFindParameter(name), location);
                    if (found.Value == null) throw new Failure(OptimizationError.NewParameterNotEvaluated(name), location);
                    return Value(found.Value.Value, location);
                }

                case AstNode.RegularOperationCall call:
                {
                    var operation = call._operationInfo;
                    var args = new AstNodeInfo[call._arguments.Length];
                    for (int i = 0; i < args.Length; i++) args[i] = Visit(context, call._arguments[i], hoisted, ref meta);
                    if (!operation.isConstantValue)
                    {
                        meta = NotDeterministic(meta);
                        return new AstNodeInfo(AstNode.NewRegularOperationCall(operation, args), location);
                    }
                    if (args.All(a => a.node.IsArgument))
                        return Value(operation.evaluateFunction.Invoke(args.Select(a => ((AstNode.Argument)a.node)._value).ToArray()), location);
                    return new AstNodeInfo(AstNode.NewRegularOperationCall(operation, args), location);
                }

                case AstNode.SpecialOperationCall special:
                    return VisitSpecial(context, special.item1, Visit(context, special.item2, hoisted, ref meta), location, hoisted, ref meta);

                default:
                    return ast;
            }
        }

        private static string ConstantText(AstNodeInfo argument) =>
            argument.node is AstNode.Argument { _value: Cell.Text text } ? text.Item : null;

        private static AstNodeInfo VisitSpecial(FormulaContext context, SpecialFunction function, AstNodeInfo argument, FormulaLocation location, List<Statement> hoisted, ref FormulaMetaInfo meta)
        {
            if (function.IsColumnExists)
            {
                if (context.contextDataset == null) throw new Failure(OptimizationError.ColumnExistsCallInGlobalFormula, location);
                var operation = OperationCallInfoModule.fromFunction(FunctionTable.getColumnExistsOperation(context.contextDataset.Value));
                if (argument.node is AstNode.Argument constant)
                    return Value(operation.evaluateFunction.Invoke(new[] { constant._value }), location);
                return new AstNodeInfo(AstNode.NewRegularOperationCall(operation, new[] { argument }), location);
            }

            var keyword = ConstantText(argument);
            if (function.IsSystem || function.IsMetaData)
            {
                if (keyword == null)
                    throw new Failure(function.IsSystem ? OptimizationError.SystemCallWithNonConstantParameter : OptimizationError.MetaDataCallWithNonConstantParameter, location);
                var value = function.IsSystem ? SpecialFunctions.system(context, keyword) : SpecialFunctions.metaData(context, keyword);
                if (value.IsError) throw new Failure(OptimizationError.NewInvalidFunctionUsageError(value.ErrorValue), location);
                return Value(value.ResultValue, location);
            }

            // Eval: the text is parsed as a formula of its own and takes the call's place.
            if (keyword == null) throw new Failure(OptimizationError.EvalCallWithNonConstantParameter, location);
            var parsed = Parser.parseFormula(new ParserContext(ListModule.Empty<string>(), LexerModule.create(keyword)));
            if (parsed.IsError) throw new Failure(OptimizationError.NewCannotParseEvalFormula(parsed.ErrorValue), location);
            meta = FormulaMetaInfoModule.merge(meta, FormulaMetaInfoModule.fromFormula(keyword));
            foreach (var statement in parsed.ResultValue.statementList)
                hoisted.Add(VisitStatement(context, statement, hoisted, ref meta));
            return Visit(context, parsed.ResultValue.resultNode, hoisted, ref meta);
        }

        private static Statement VisitStatement(FormulaContext context, Statement statement, List<Statement> hoisted, ref FormulaMetaInfo meta)
        {
            if (statement is Statement.Assume assume)
            {
                var test = Visit(context, assume._expressionToValidate, hoisted, ref meta);
                var message = Visit(context, assume._errorMessageExpr, hoisted, ref meta);
                return Statement.NewAssume(test, message);
            }
            var assign = (Statement.Assign)statement;
            var m = meta;
            var expr = Visit(context, assign._assignExpr, hoisted, ref meta);
            meta = FormulaMetaInfoModule.merge(meta, new FormulaMetaInfo(m.parameterNames, m.fieldNames, SetModule.Singleton(assign._variableName), m.usedVariables, m.nestedFormulas, m.hasNestedFormula, m.isConstant, m.isDeterministic, m.warnings));
            return Statement.NewAssign(assign._variableName, expr);
        }

        /// <summary>
        /// Visits the statements in order, then the result expression. The first failure ends the
        /// visit with its error and the location of the node that caused it.
        /// </summary>
        public static FSharpResult<Tuple<ParsedFormula, FormulaMetaInfo>, FormulaErrorInfo<OptimizationError>> visit(FormulaContext context, ParsedFormula formula)
        {
            var meta = FormulaMetaInfoModule.empty;
            var statements = new List<Statement>();
            try
            {
                foreach (var statement in formula.statementList)
                {
                    var hoisted = new List<Statement>();
                    var visited = VisitStatement(context, statement, hoisted, ref meta);
                    statements.AddRange(hoisted);
                    statements.Add(visited);
                }
                var resultHoisted = new List<Statement>();
                var result = Visit(context, formula.resultNode, resultHoisted, ref meta);
                statements.AddRange(resultHoisted);
                return FSharpResult<Tuple<ParsedFormula, FormulaMetaInfo>, FormulaErrorInfo<OptimizationError>>.NewOk(
                    Tuple.Create(new ParsedFormula(ListModule.OfSeq(statements), result), meta));
            }
            catch (Failure failure)
            {
                return FSharpResult<Tuple<ParsedFormula, FormulaMetaInfo>, FormulaErrorInfo<OptimizationError>>.NewError(failure.Error);
            }
        }
    }
}

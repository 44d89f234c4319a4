using System.Linq;
using Microsoft.FSharp.Collections;
using Morph.DataServices.Expressions.Parsing;

namespace Morph.DataServices.Expressions.Optimization
{
    /// <summary>
    /// Collects the meta info of a parsed formula from its tree alone, without a context: the
    /// fields, parameters, variables and nested formula texts it names, and whether every
    /// operation it calls is deterministic. (The CollectMetaInfoVisitor.cs beside is another
    /// version's, over another FormulaMetaInfo.)
    /// </summary>
    public static class CollectMetaInfoVisitor
    {
        public static FormulaMetaInfo visitAST(AstNodeInfo ast)
        {
            switch (ast.node)
            {
                case AstNode.RefField refField:
                    return FormulaMetaInfoModule.fromField(refField._fieldName);
                case AstNode.RefParam refParam:
                    return FormulaMetaInfoModule.fromParameter(refParam._paramName);
                case AstNode.Variable variable:
                    return FormulaMetaInfoModule.fromUsedVariable(variable._variableName);
                case AstNode.SpecialOperationCall special:
                    // A constant text given to eval is a nested formula; anything else adds only
                    // what its argument names.
                    var inner = visitAST(special.item2);
                    if (special.item1.IsEval && special.item2.node is AstNode.Argument { _value: Morph.FSContracts.Cell.Text text })
                        return FormulaMetaInfoModule.merge(FormulaMetaInfoModule.fromFormula(text.Item), inner);
                    return inner;
                case AstNode.RegularOperationCall call:
                    var e = FormulaMetaInfoModule.empty;
                    var own = new FormulaMetaInfo(e.parameterNames, e.fieldNames, e.declaredVariables, e.usedVariables, e.nestedFormulas, e.hasNestedFormula, e.isConstant, call._operationInfo.isConstantValue, e.warnings);
                    return call._arguments.Aggregate(own, (m, a) => FormulaMetaInfoModule.merge(m, visitAST(a)));
                default:
                    return FormulaMetaInfoModule.empty;
            }
        }

        internal static FormulaMetaInfo StatementMetaInfo(Statement statement)
        {
            if (statement is Statement.Assume assume)
                return FormulaMetaInfoModule.merge(visitAST(assume._expressionToValidate), visitAST(assume._errorMessageExpr));
            var assign = (Statement.Assign)statement;
            var m = visitAST(assign._assignExpr);
            return new FormulaMetaInfo(m.parameterNames, m.fieldNames, m.declaredVariables.Add(assign._variableName), m.usedVariables, m.nestedFormulas, m.hasNestedFormula, m.isConstant, m.isDeterministic, m.warnings);
        }

        /// <summary>The statements in order, then the result expression.</summary>
        public static FormulaMetaInfo visit(ParsedFormula formula) =>
            FormulaMetaInfoModule.merge(
                formula.statementList.Aggregate(FormulaMetaInfoModule.empty, (m, s) => FormulaMetaInfoModule.merge(m, StatementMetaInfo(s))),
                visitAST(formula.resultNode));
    }
}

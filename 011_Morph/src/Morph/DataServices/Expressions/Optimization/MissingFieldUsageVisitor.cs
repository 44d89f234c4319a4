/*
 * Checks a parsed formula against an input dataset, a map from field name to field info, and
 * reports the first field reference whose name is not a key of that map. visit scans the statement
 * list first and then the result node. Each statement goes through FindMissingFieldInStatement,
 * which hands one expression (an assignment) or two (an assumption) to visitAST. visitAST recurses
 * only into the arguments of regular operation calls, so references under any other node kind are
 * not inspected. The nested function classes carry the dataset so the F# Choose helpers can call
 * back into these methods, and a null option result means no missing field was found.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using IntrinsicFunctions = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions;
using ExtraTopLevelOperators = Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Operators = Microsoft.FSharp.Core.Operators;
using PrintfModule = Microsoft.FSharp.Core.PrintfModule;
using ListModule = Microsoft.FSharp.Collections.ListModule;
using SeqModule = Microsoft.FSharp.Collections.SeqModule;
using MapModule = Microsoft.FSharp.Collections.MapModule;
using OptionModule = Microsoft.FSharp.Core.OptionModule;

namespace Morph.DataServices.Expressions.Optimization
{
    public static class MissingFieldUsageVisitor
    {
        /// <summary>
        /// Precondition: the statement is either an Assume or an Assign, because any other
        /// Statement subtype fails the cast below with InvalidCastException. Returns the first
        /// error found in the statement's expressions, or null.
        /// </summary>
        internal static FSharpOption<FormulaErrorInfo<OptimizationError>> FindMissingFieldInStatement(FSharpMap<string, FormulaFieldInfo> inputDataset, Morph.DataServices.Expressions.Parsing.Statement statement)
        {
            if (!(statement is Morph.DataServices.Expressions.Parsing.Statement.Assume))
            {
                // An assignment contributes a single expression, so visitAST's result is returned
                // directly.
                Morph.DataServices.Expressions.Parsing.Statement.Assign assign = (Morph.DataServices.Expressions.Parsing.Statement.Assign)statement;
                return MissingFieldUsageVisitor.visitAST(inputDataset, assign._assignExpr);
            }
            Morph.DataServices.Expressions.Parsing.Statement.Assume assume = (Morph.DataServices.Expressions.Parsing.Statement.Assume)statement;
            Morph.DataServices.Expressions.Parsing.AstNodeInfo expressionToValidate = assume._expressionToValidate;
            Morph.DataServices.Expressions.Parsing.AstNodeInfo errorMessageExpr = assume._errorMessageExpr;
            // The validated expression is listed before the message expression, so when both
            // reference missing fields, the error reported is the one in the condition.
            Morph.DataServices.Expressions.Parsing.AstNodeInfo[] expressions = new Morph.DataServices.Expressions.Parsing.AstNodeInfo[] {expressionToValidate, errorMessageExpr};
            FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>> checkExpression = new MissingFieldUsageVisitor.MissingFieldArgumentFunc(inputDataset);
            // Seq.choose is lazy, so TryHead stops at the first Some; the message expression is
            // visited only when the condition has no missing field.
            return SeqModule.TryHead<FormulaErrorInfo<OptimizationError>>(SeqModule.Choose<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FormulaErrorInfo<OptimizationError>>(checkExpression, expressions));
        }

        internal static FSharpOption<FormulaErrorInfo<OptimizationError>> FindMissingFieldInStatements(FSharpMap<string, FormulaFieldInfo> inputDataset, FSharpList<Morph.DataServices.Expressions.Parsing.Statement> statements)
        {
            // List.choose is eager: every statement is checked and all errors are collected before
            // TryHead keeps the first one in statement order. For statements [a; b; c] where b and
            // c both miss fields, b's error is returned; an empty list gives null.
            return (ListModule.TryHead<FormulaErrorInfo<OptimizationError>>(ListModule.Choose<Morph.DataServices.Expressions.Parsing.Statement, FormulaErrorInfo<OptimizationError>>(new MissingFieldUsageVisitor.MissingFieldStatementFunc(inputDataset), statements)));
        }

        /// <summary>
        /// visit the given AST and check that every referenced field exists in the input dataset
        /// </summary>
        public static FSharpOption<FormulaErrorInfo<OptimizationError>> visitAST(FSharpMap<string, FormulaFieldInfo> inputDataset,  Morph.DataServices.Expressions.Parsing.AstNodeInfo ast)
        {
            Morph.DataServices.Expressions.Parsing.AstNode node = ast.node;
            /*
            if the current node is refering to a field name ensure that the field exists in the dataset, if not return an error.
            */
            if (node is Morph.DataServices.Expressions.Parsing.AstNode.RefField)
            {
                Morph.DataServices.Expressions.Parsing.AstNode.RefField refField = (Morph.DataServices.Expressions.Parsing.AstNode.RefField)node;
                string fieldName = refField._fieldName;
                // TryFind gives null (None) when the key is absent, and the lookup is an exact key
                // match. A hit means the reference is valid, so this leaf yields no error.
                if (!(MapModule.TryFind<string, FormulaFieldInfo>(fieldName, inputDataset) == null))
                {
                    return null;
                }
                // The error carries the field name and this node's formula location, so the report
                // points at the offending reference.
                OptimizationError error = OptimizationError.NewCannotFindField(fieldName);
                return (FSharpOption<FormulaErrorInfo<OptimizationError>>.Some(new FormulaErrorInfo<OptimizationError>(error, ast.formulaLocation)));
            }
            if (node is Morph.DataServices.Expressions.Parsing.AstNode.RegularOperationCall)
            {
                Morph.DataServices.Expressions.Parsing.AstNode.RegularOperationCall operationCall = (Morph.DataServices.Expressions.Parsing.AstNode.RegularOperationCall)node;
                Morph.DataServices.Expressions.Parsing.AstNodeInfo[] arguments = operationCall._arguments;
                FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>> checkArgument = new MissingFieldUsageVisitor.MissingFieldAstFunc(inputDataset);
                // Arguments are checked left to right and recursively, and the lazy choose stops
                // at the first argument containing a missing field. For f(a, g(b, c)) with b and c
                // missing, only b is reported.
                return SeqModule.TryHead<FormulaErrorInfo<OptimizationError>>(SeqModule.Choose(checkArgument, arguments));
            }
            // Every other node kind yields null without any children it may have being inspected.
            return null;
        }

        public static FSharpOption<FormulaErrorInfo<OptimizationError>> visit(FSharpMap<string, FormulaFieldInfo> inputDatset,  Morph.DataServices.Expressions.Parsing.ParsedFormula formula)
        {
            // Statements are checked before the result node, so an error in any statement takes
            // precedence over one in the final expression.
            FSharpOption<FormulaErrorInfo<OptimizationError>> result = MissingFieldUsageVisitor.FindMissingFieldInStatements(
                inputDatset,
                formula.statementList
            );
            if (!(result == null))
            {
                return result;
            }
            return (MissingFieldUsageVisitor.visitAST(inputDatset, formula.resultNode));
        }

        /// <summary>
        /// Wraps visitAST as an F# function value so Seq.choose can apply it to operation-call
        /// arguments, recursing with the same dataset.
        /// </summary>
        [Serializable]
        internal sealed class MissingFieldAstFunc : FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>>
        {
            /// <summary>
            /// The dataset captured at construction and passed to every visitAST call this function
            /// makes.
            /// </summary>
            public FSharpMap<string, FormulaFieldInfo> inputDataset;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MissingFieldAstFunc(FSharpMap<string, FormulaFieldInfo> inputDataset)
            {
                this.inputDataset = inputDataset;
            }
            public override FSharpOption<FormulaErrorInfo<OptimizationError>> Invoke(Morph.DataServices.Expressions.Parsing.AstNodeInfo ast)
            {
                return MissingFieldUsageVisitor.visitAST(
                    inputDataset,
                    ast
                );
            }
        }
        /// <summary>
        /// Same behaviour as MissingFieldAstFunc; this one is used for the expressions of an Assume
        /// statement.
        /// </summary>
        [Serializable]
        internal sealed class MissingFieldArgumentFunc : FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>>
        {
            public FSharpMap<string, FormulaFieldInfo> inputDataset;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MissingFieldArgumentFunc(FSharpMap<string, FormulaFieldInfo> inputDataset)
            {
                this.inputDataset = inputDataset;
            }
            public override FSharpOption<FormulaErrorInfo<OptimizationError>> Invoke(Morph.DataServices.Expressions.Parsing.AstNodeInfo ast)
            {
                return MissingFieldUsageVisitor.visitAST(
                    inputDataset,
                    ast
                );
            }
        }

        /// <summary>
        /// Adapts FindMissingFieldInStatement to an F# function over statements, so List.choose in
        /// FindMissingFieldInStatements can apply it to each statement.
        /// </summary>
        [Serializable]
        internal sealed class MissingFieldStatementFunc : FSharpFunc<Morph.DataServices.Expressions.Parsing.Statement, FSharpOption<FormulaErrorInfo<OptimizationError>>>
        {
            public FSharpMap<string, FormulaFieldInfo> inputDataset;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MissingFieldStatementFunc(FSharpMap<string, FormulaFieldInfo> inputDataset)
            {
                this.inputDataset = inputDataset;
            }
            public override FSharpOption<FormulaErrorInfo<OptimizationError>> Invoke(Morph.DataServices.Expressions.Parsing.Statement statement)
            {
                return MissingFieldUsageVisitor.FindMissingFieldInStatement(inputDataset, statement);
            }
        }
    }
}

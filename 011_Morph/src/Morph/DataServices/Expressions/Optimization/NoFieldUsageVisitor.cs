/*
 * Rejects any field reference inside a formula checked in a context that has no fields, reporting
 * the first such reference as a FieldReferenceInGlobalFormula error with its location. The
 * traversal follows the same path as the missing-field check: visit scans the statement list and
 * then the result node, and each statement feeds one or two expressions to visitAST. visitAST
 * recurses only through the arguments of regular operation calls. No lookup is made, so every
 * RefField reached is an error regardless of its name. The nested function classes hold the
 * FormulaContext so the F# Choose helpers can call back into these methods, and a null option
 * means no field reference was found.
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
using OptionModule = Microsoft.FSharp.Core.OptionModule;

namespace Morph.DataServices.Expressions.Optimization
{
    /// <summary>
    /// This is used for properties that dont use fields.
    /// </summary>
    public static class NoFieldUsageVisitor
    {
        /// <summary>
        /// Precondition: the statement is an Assume or an Assign, because any other subtype fails
        /// the cast. Returns null when none of its expressions reference a field.
        /// </summary>
        internal static FSharpOption<FormulaErrorInfo<OptimizationError>> FindNoFieldInStatement(FormulaContext context, Morph.DataServices.Expressions.Parsing.Statement statement)
        {
            if (!(statement is Morph.DataServices.Expressions.Parsing.Statement.Assume))
            {
                Morph.DataServices.Expressions.Parsing.Statement.Assign assign = (Morph.DataServices.Expressions.Parsing.Statement.Assign)statement;
                // An assignment has one expression to scan, so visitAST's result is returned as
                // is.
                return NoFieldUsageVisitor.visitAST(context, assign._assignExpr);
            }
            Morph.DataServices.Expressions.Parsing.Statement.Assume assume = (Morph.DataServices.Expressions.Parsing.Statement.Assume)statement;
            Morph.DataServices.Expressions.Parsing.AstNodeInfo expressionToValidate = assume._expressionToValidate;
            Morph.DataServices.Expressions.Parsing.AstNodeInfo errorMessageExpr = assume._errorMessageExpr;
            // The condition comes first and the message second, so if both reference fields, the
            // condition's reference is the one reported.
            Morph.DataServices.Expressions.Parsing.AstNodeInfo[] expressions = new Morph.DataServices.Expressions.Parsing.AstNodeInfo[] {expressionToValidate, errorMessageExpr};
            FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>> checkExpression = new NoFieldUsageVisitor.NoFieldArgumentFunc(context);
            // The lazy Seq.choose together with TryHead visits the message expression only when
            // the condition is free of field references.
            return SeqModule.TryHead<FormulaErrorInfo<OptimizationError>>(SeqModule.Choose<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FormulaErrorInfo<OptimizationError>>(checkExpression, expressions));
        }

        internal static FSharpOption<FormulaErrorInfo<OptimizationError>> FindNoFieldInStatements(FormulaContext context, FSharpList<Morph.DataServices.Expressions.Parsing.Statement> statements)
        {
            // List.choose runs the check on every statement before TryHead picks the first error,
            // so the error returned belongs to the earliest offending statement. An empty
            // statement list gives null.
            return (ListModule.TryHead<FormulaErrorInfo<OptimizationError>>(ListModule.Choose<Morph.DataServices.Expressions.Parsing.Statement, FormulaErrorInfo<OptimizationError>>(new NoFieldUsageVisitor.NoFieldStatementFunc(context), statements)));
        }

        /// <summary>
        /// visit the given AST check for "field" usage incorrectly (ie fields inside global formulas)
        /// </summary>
        public static FSharpOption<FormulaErrorInfo<OptimizationError>> visitAST(FormulaContext context,  Morph.DataServices.Expressions.Parsing.AstNodeInfo ast)
        {
            Morph.DataServices.Expressions.Parsing.AstNode node = ast.node;
            /*
            check if we are evaluating a node/ASTinfo that has a reference field inside it, 
            if it does then return there is a problem with that field, because a global context does not
            have fields.
            */
            if (node is Morph.DataServices.Expressions.Parsing.AstNode.RefField)
            {
                // Any field reference is rejected, so the name is read only to include it in the
                // error.
                Morph.DataServices.Expressions.Parsing.AstNode.RefField refField = (Morph.DataServices.Expressions.Parsing.AstNode.RefField)node;
                string fieldName = refField._fieldName;
                /*
                if we are parsing a property we dont allow field defs referenced in the code.
                anywhere that the error below is generated would be put where the token of "fieldRef" gets evaluated (ie cant use a field)
                */
                OptimizationError error = OptimizationError.NewFieldReferenceInGlobalFormula(fieldName);
                // The location comes from the AstNodeInfo wrapping the reference, which points the
                // error at the field token itself.
                return (FSharpOption<FormulaErrorInfo<OptimizationError>>.Some(new FormulaErrorInfo<OptimizationError>(error, ast.formulaLocation)));
            }
            if (node is Morph.DataServices.Expressions.Parsing.AstNode.RegularOperationCall)
            {
                Morph.DataServices.Expressions.Parsing.AstNode.RegularOperationCall operationCall = (Morph.DataServices.Expressions.Parsing.AstNode.RegularOperationCall)node;
                Morph.DataServices.Expressions.Parsing.AstNodeInfo[] arguments = operationCall._arguments;
                FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>> checkArgument = new NoFieldUsageVisitor.NoFieldAstFunc(context);
                // Recursion happens only here: each argument is visited left to right, and the
                // first argument containing a field reference at any depth supplies the error. For
                // max(1, f(x)) where x is a field, the second argument's subtree returns the error
                // and the first yields nothing.
                return SeqModule.TryHead<FormulaErrorInfo<OptimizationError>>(SeqModule.Choose(checkArgument, arguments));
            }
            // All other node kinds yield null without their children being inspected, so a field
            // reference below such a node is not reported.
            return null;
        }

        public static FSharpOption<FormulaErrorInfo<OptimizationError>> visit(FormulaContext context,  Morph.DataServices.Expressions.Parsing.ParsedFormula formula)
        {
            // Statements are scanned before the result node, so a field reference in a statement
            // is reported ahead of one in the final expression.
            FSharpOption<FormulaErrorInfo<OptimizationError>> result = NoFieldUsageVisitor.FindNoFieldInStatements(
                context,
                formula.statementList
            );
            if (!(result == null))
            {
                return result;
            }
            return (NoFieldUsageVisitor.visitAST(context, formula.resultNode));
        }

        /// <summary>
        /// Function value over AST nodes that re-enters visitAST with the captured context; it is
        /// used for operation-call arguments.
        /// </summary>
        [Serializable]
        internal sealed class NoFieldAstFunc : FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>>
        {
            /// <summary>
            /// The context captured at construction and handed to each visitAST call.
            /// </summary>
            public FormulaContext context;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NoFieldAstFunc(FormulaContext context)
            {
                this.context = context;
            }
            public override FSharpOption<FormulaErrorInfo<OptimizationError>> Invoke(Morph.DataServices.Expressions.Parsing.AstNodeInfo ast)
            {
                return NoFieldUsageVisitor.visitAST(
                    context,
                    ast
                );
            }
        }
        /// <summary>
        /// Behaves like NoFieldAstFunc; this one is used for the two expressions of an Assume
        /// statement.
        /// </summary>
        [Serializable]
        internal sealed class NoFieldArgumentFunc : FSharpFunc<Morph.DataServices.Expressions.Parsing.AstNodeInfo, FSharpOption<FormulaErrorInfo<OptimizationError>>>
        {
            public FormulaContext context;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NoFieldArgumentFunc(FormulaContext context)
            {
                this.context = context;
            }
            public override FSharpOption<FormulaErrorInfo<OptimizationError>> Invoke(Morph.DataServices.Expressions.Parsing.AstNodeInfo ast)
            {
                return NoFieldUsageVisitor.visitAST(
                    context,
                    ast
                );
            }
        }

        /// <summary>
        /// Function value over statements that calls FindNoFieldInStatement with the captured
        /// context, so List.choose in FindNoFieldInStatements can apply it to each statement.
        /// </summary>
        [Serializable]
        internal sealed class NoFieldStatementFunc : FSharpFunc<Morph.DataServices.Expressions.Parsing.Statement, FSharpOption<FormulaErrorInfo<OptimizationError>>>
        {
            public FormulaContext context;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NoFieldStatementFunc(FormulaContext context)
            {
                this.context = context;
            }
            public override FSharpOption<FormulaErrorInfo<OptimizationError>> Invoke(Morph.DataServices.Expressions.Parsing.Statement statement)
            {
                return NoFieldUsageVisitor.FindNoFieldInStatement(context, statement);
            }
        }
    }
}

/*
 * Turns a parsed formula into a compiled delegate by building a System.Linq.Expressions tree. For
 * a dataset row, compile calls CompileWithFields, which first folds each field name from the meta
 * info into a map of field-read expressions (CompileFieldSet, FieldFoldStep,
 * CompileFieldReference). CompileFormula then folds the statements into a map of named variables
 * (CompileStatements, StatementFoldStep, CompileStatement) and compiles the result node with
 * CompileNode. compileGlobal skips the field step and passes no field map, so field references
 * fail there. Every stage returns an ExpressionBlock whose declared variables and assign
 * expressions are merged upward, and both entry points wrap the final block in Expression.Block
 * and a lambda before calling Compile.
 */
using global::System;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Linq.Expressions;
using global::Microsoft.FSharp.Core;
using global::Microsoft.FSharp.Collections;
using global::Microsoft.FSharp.Control;
using global::Morph.FSContracts;
using global::Morph.DataServices.Expressions.Parsing;
using global::Morph.DataServices.Expressions.Library.Compilation;
using assignStmt = global::Morph.DataServices.Expressions.Parsing.Statement.Assign;
using assumeStmt = global::Morph.DataServices.Expressions.Parsing.Statement.Assume;
using datasetExprs = global::Morph.DataServices.Expressions.Compilation.DatasetExpressions;
using CompileHelpers = global::Morph.DataServices.Expressions.Library.Compilation.CompileHelpers;

namespace Morph.DataServices.Expressions.Compilation {
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class Compiler {
        /// <summary>
        /// Record pairing the two lambda parameters, the dataset and the row index, that every
        /// field read compiled by CompileFieldReference is built against; compile creates one
        /// instance and passes it down.
        /// </summary>
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class LambdaParameters : global::System.IEquatable<global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters>, global::System.Collections.IStructuralEquatable {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::System.Linq.Expressions.ParameterExpression datasetParameter;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::System.Linq.Expressions.ParameterExpression rowIndexParameter;
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public global::System.Linq.Expressions.ParameterExpression Dataset {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get { return datasetParameter; }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public global::System.Linq.Expressions.ParameterExpression RowIndex {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get { return rowIndexParameter; }
            }

            [TypeMemberAccess(
                global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
                | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
                | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
                | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
                typeof(global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters))]
            public LambdaParameters(global::System.Linq.Expressions.ParameterExpression dataset, global::System.Linq.Expressions.ParameterExpression rowIndex) {
                this.datasetParameter = dataset;
                this.rowIndexParameter = rowIndex;
            }

            /// <summary>
            /// Renders the record with F# structured "%+0A" formatting, which includes both
            /// parameter expressions.
            /// </summary>
            public override global::System.String ToString() {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters, global::System.String>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters, global::System.String>, global::Microsoft.FSharp.Core.Unit, global::System.String, global::System.String, global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters>("%+0A")).Invoke(this);
            }

            /// <summary>
            /// Hashes rowIndexParameter first and then folds datasetParameter into that running
            /// value, so both parameters contribute and swapping them changes the hash.
            /// </summary>
            public global::System.Int32 GetHashCode(global::System.Collections.IEqualityComparer comp) {
                if (this != null) {
                    global::System.Int32 num = 0;
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Linq.Expressions.ParameterExpression>(comp, this.rowIndexParameter) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Linq.Expressions.ParameterExpression>(comp, this.datasetParameter) + ((num << 6) + (num >> 2)));
                    return num;
                } else {
                    return 0;
                }
            }

            public sealed override global::System.Int32 GetHashCode() {
                return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two records are equal under the given comparer only when both the dataset parameters
            /// and the row index parameters compare equal; a non-null record never equals null.
            /// </summary>
            public global::System.Boolean Equals(global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters obj, global::System.Collections.IEqualityComparer comp) {
                if (this != null) {
                    if (obj != null) {
                        return (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Linq.Expressions.ParameterExpression>(comp, this.datasetParameter, obj.Dataset)) && (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Linq.Expressions.ParameterExpression>(comp, this.rowIndexParameter, obj.RowIndex));
                    } else {
                        return false;
                    }
                } else {
                    // Reached only when this is null, where equality holds just for a null
                    // argument.
                    return object.ReferenceEquals(obj, null);
                }
            }

            public global::System.Boolean Equals(global::System.Object obj, global::System.Collections.IEqualityComparer comp) {
                global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters fobj = obj as global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters;
                if (fobj != null) {
                    return Equals(fobj, comp);
                } else {
                    return false;
                }
            }

            /// <summary>
            /// Same field-by-field comparison as the comparer overload, using F# generic equality
            /// without an explicit comparer.
            /// </summary>
            public global::System.Boolean Equals(global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters obj) {
                if (this != null) {
                    if (obj != null) {
                        return (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Linq.Expressions.ParameterExpression>(this.datasetParameter, obj.Dataset)) && (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Linq.Expressions.ParameterExpression>(this.rowIndexParameter, obj.RowIndex));
                    } else {
                        return false;
                    }
                } else {
                    return object.ReferenceEquals(obj, null);
                }
            }

            /// <summary>
            /// Any object that is not a LambdaParameters, including null, is unequal.
            /// </summary>
            public sealed override global::System.Boolean Equals(global::System.Object obj) {
                global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters fobj = obj as global::Morph.DataServices.Expressions.Compilation.Compiler.LambdaParameters;
                if (fobj != null) {
                    return Equals(fobj);
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fold step for CompileFieldSet: for each field name, it compiles a read of that field and
        /// extends the accumulated name-to-expression map and block.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FieldFoldStep : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>, global::Morph.DataServices.Expressions.Compilation.ExpressionBlock>, global::System.String, global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>, global::Morph.DataServices.Expressions.Compilation.ExpressionBlock>> {
            public FSharpMap<String, FormulaFieldInfo> fieldInfos;
            public LambdaParameters lambdaParameters;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FieldFoldStep(FSharpMap<String, FormulaFieldInfo> fieldInfos, LambdaParameters lambdaParameters) {
                this.fieldInfos = fieldInfos;
                this.lambdaParameters = lambdaParameters;
            }

            public override Tuple<FSharpMap<String, Expression>, ExpressionBlock> Invoke(Tuple<FSharpMap<String, Expression>, ExpressionBlock> state, String fieldName) {
                FSharpMap<String, Expression> variables = state.Item1;
                ExpressionBlock block = state.Item2;
                // The F# map indexer throws KeyNotFoundException if the meta info names a field
                // that fieldInfos lacks.
                FormulaFieldInfo formulaFieldInfo = fieldInfos[fieldName];
                ExpressionBlock fieldBlock = Compiler.CompileFieldReference(lambdaParameters, formulaFieldInfo);
                ExpressionBlock mergedBlock = ExpressionBlockModule.merge(block, fieldBlock);
                Expression fieldExpression = fieldBlock.resultExpression;
                // Map.Add replaces an existing key, so a repeated field name keeps only its latest
                // expression, while its block has already been merged again.
                return new Tuple<FSharpMap<String, Expression>, ExpressionBlock>(variables.Add(fieldName, fieldExpression), mergedBlock);
            }
        }

        /// <summary>
        /// Deferred builder for the error cell that CompileFieldReference returns when the cell
        /// read yields an error; the message names the field.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FieldErrorFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::System.Linq.Expressions.Expression> {
            public FormulaFieldInfo fieldInfo;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FieldErrorFactory(FormulaFieldInfo fieldInfo) {
                this.fieldInfo = fieldInfo;
            }

            public override Expression Invoke(Unit unitVar) {
                return CompileHelpers.CellExpressions.NewError("#Error: Field index " + fieldInfo.fieldName + " is out of bounds.");
            }
        }

        /// <summary>
        /// Merges two blocks; its shared Instance is the reducer CompileNode hands to Array.reduce
        /// for operation arguments.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BlockMerger : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Morph.DataServices.Expressions.Compilation.ExpressionBlock, global::Morph.DataServices.Expressions.Compilation.ExpressionBlock, global::Morph.DataServices.Expressions.Compilation.ExpressionBlock> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BlockMerger() {
            }
            internal static readonly global::Morph.DataServices.Expressions.Compilation.Compiler.BlockMerger Instance = new global::Morph.DataServices.Expressions.Compilation.Compiler.BlockMerger();

            public override global::Morph.DataServices.Expressions.Compilation.ExpressionBlock Invoke(global::Morph.DataServices.Expressions.Compilation.ExpressionBlock a, global::Morph.DataServices.Expressions.Compilation.ExpressionBlock b) {
                return global::Morph.DataServices.Expressions.Compilation.ExpressionBlockModule.merge(a, b);
            }
        }

        /// <summary>
        /// Deferred accessor returning the raw cell-read expression, used as the non-error branch
        /// in CompileFieldReference.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FieldValueThunk : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::System.Linq.Expressions.Expression> {
            public ExpressionBlock fieldValueBlock;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FieldValueThunk(ExpressionBlock fieldValueBlock) {
                this.fieldValueBlock = fieldValueBlock;
            }

            public override Expression Invoke(Unit unitVar) {
                return fieldValueBlock.resultExpression;
            }
        }

        /// <summary>
        /// Fold step for CompileStatements: each statement is compiled with the variables produced
        /// by the statements before it, so later statements can refer to earlier names.
        /// </summary>
        [global::System.Serializable]
        internal sealed class StatementFoldStep : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>, global::Morph.DataServices.Expressions.Compilation.ExpressionBlock>, global::Morph.DataServices.Expressions.Parsing.Statement, global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>, global::Morph.DataServices.Expressions.Compilation.ExpressionBlock>> {
            public FSharpOption<FSharpMap<String, Expression>> fieldVariablesDict;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal StatementFoldStep(FSharpOption<FSharpMap<String, Expression>> fieldVariablesDict) {
                this.fieldVariablesDict = fieldVariablesDict;
            }

            public override Tuple<FSharpMap<String, Expression>, ExpressionBlock> Invoke(Tuple<FSharpMap<String, Expression>, ExpressionBlock> state, Statement statement) {
                FSharpMap<String, Expression> variables = state.Item1;
                ExpressionBlock block = state.Item2;
                Tuple<FSharpMap<String, Expression>, ExpressionBlock> tuple = Compiler.CompileStatement(fieldVariablesDict, variables, statement);
                FSharpMap<String, Expression> newVariables = tuple.Item1;
                ExpressionBlock statementBlock = tuple.Item2;
                // The new statement's block is passed as the first argument to merge and the
                // accumulated block as the second, the reverse of the order used in FieldFoldStep.
                return new Tuple<FSharpMap<String, Expression>, ExpressionBlock>(newVariables, ExpressionBlockModule.merge(statementBlock, block));
            }
        }

        /// <summary>
        /// Recursively compiles one AST node into a block whose resultExpression yields a Cell.
        /// fieldVariables is None (null) in global context, and variables holds the names bound by
        /// earlier Assign statements.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1, 1})]
        internal static ExpressionBlock CompileNode(global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>> fieldVariables, global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression> variables, global::Morph.DataServices.Expressions.Parsing.AstNodeInfo nodeInfo) {
            AstNode node = nodeInfo.node;
            if (node is AstNode.Argument) {
                AstNode.Argument argument = node as AstNode.Argument;
                Cell _value = argument._value;

                // A literal argument becomes a constant typed as the cell type, with no variables
                // or assignments.
                Expression constantExpr = Expression.Constant(_value, CompileHelpers.CellExpressions.cellType);
                return new ExpressionBlock(constantExpr, FSharpList<ParameterExpression>.Empty, FSharpList<Expression>.Empty);
            }
            else if (node is AstNode.Variable) {
                AstNode.Variable variable = node as AstNode.Variable;
                String _variableName = variable._variableName;

                // Map.find throws KeyNotFoundException when the name was never assigned by an
                // earlier statement.
                Expression variableExpr = MapModule.Find<String, Expression>(_variableName, variables);
                return new ExpressionBlock(variableExpr, FSharpList<ParameterExpression>.Empty, FSharpList<Expression>.Empty);
            }
            else if (node is AstNode.RegularOperationCall) {
                AstNode.RegularOperationCall regularOperationCall = node as AstNode.RegularOperationCall;
                OperationCallInfo _operationInfo = regularOperationCall._operationInfo;
                AstNodeInfo[] _arguments = regularOperationCall._arguments;
                // A null argument array is rejected before any argument is compiled.
                if (_arguments == null)
                {
                    throw new ArgumentNullException("source");
                }
                else
                {
                    // Arguments are compiled depth-first in source order, and their result
                    // expressions are passed to the operation's own compileFunction.
                    ExpressionBlock[] array = new ExpressionBlock[_arguments.Length];
                    {
                        int num = 0;
                        while (num < array.Length)
                        {
                            array[num] = Compiler.CompileNode(fieldVariables, variables, _arguments[num]);
                            num++;
                        }
                    }
                    ExpressionBlock[] array_2 = array;
                    if (array_2 == null)
                    {
                        throw new ArgumentNullException("source");
                    }
                    else
                    {
                        Expression[] array_3 = new Expression[array_2.Length];
                        {
                            int num_2 = 0;
                            while (num_2 < array_3.Length)
                            {
                                array_3[num_2] = array_2[num_2].resultExpression;
                                num_2++;
                            }
                        }
                        Expression[] argumentsArray = array_3;
                        Expression opCallExpression = _operationInfo.compileFunction.Invoke(argumentsArray);
                        // Array.reduce throws on an empty array, so a call with no arguments gets
                        // a fresh block holding only the call.
                        if (array_2.Length == 0)
                        {
                            return ExpressionBlockModule.create(opCallExpression);
                        }
                        else
                        {
                            // Reduction merges argument blocks left to right, for example args a,
                            // b, c give merge(merge(a, b), c), and add then attaches the call
                            // expression to that combined block.
                            return ExpressionBlockModule.add(opCallExpression, ArrayModule.Reduce<ExpressionBlock>(BlockMerger.Instance, array_2));
                        }
                    }
                }
            }
            else if (node is AstNode.RefField) {
                AstNode.RefField refField = node as AstNode.RefField;
                String _fieldName = refField._fieldName;

                FSharpOption<ExpressionBlock> matchValue;
                // Some field map means per-row compilation: the field's precomputed read
                // expression is reused, and the F# map indexer throws KeyNotFoundException for an
                // unknown field.
                if (fieldVariables != null)
                {
                    FSharpOption<FSharpMap<String, Expression>> _value = fieldVariables;
                    FSharpMap<String, Expression> _value_2 = _value.Value;
                    Expression expression = _value_2[_fieldName];
                    matchValue = FSharpOption<ExpressionBlock>.Some(new ExpressionBlock(expression, FSharpList<ParameterExpression>.Empty, FSharpList<Expression>.Empty));
                }
                else
                {
                    matchValue = null;
                }
                if (matchValue != null)
                {
                    return matchValue.Value;
                }
                else
                {
                    // With no field map (compileGlobal), a field reference cannot be resolved.
                    return Helper.systemfail<ExpressionBlock>("#REF cannot be evaluated in global context.");
                }
            }
            else {
                // Any other node kind is refused.
                return Helper.systemfail<ExpressionBlock>("Unauthorized AST Node");
            }
        }

        /// <summary>
        /// Compiles a single statement and returns the updated variable map with the statement's
        /// block. Assume leaves the map unchanged, while Assign binds a name.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1, 1})]
        internal static Tuple<FSharpMap<String, Expression>, ExpressionBlock> CompileStatement(global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>> fieldVariables, global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression> variables, global::Morph.DataServices.Expressions.Parsing.Statement statement) {
            ExpressionBlock block;
            if (( statement ) is global::Morph.DataServices.Expressions.Parsing.Statement.Assume)
            {
                assumeStmt assume = ((assumeStmt)statement);
                AstNodeInfo validationNode = assume._expressionToValidate;
                AstNodeInfo messageNode = assume._errorMessageExpr;
                block = CompileNode(fieldVariables, variables, validationNode);
                ExpressionBlock messageBlock = CompileNode(fieldVariables, variables, messageNode);
                // The validation result is converted to a boolean for the negated test, and the
                // message result is wrapped in an exception to throw when that test fails.
                Expression expressionExprConv = CompileHelpers.CellExpressions.Boolean(block.resultExpression);
                Expression trueExprConv = CompileHelpers.ExceptionExpressions.NewException(messageBlock.resultExpression);
                Expression trueExpr = Expression.Throw(trueExprConv);
                ConditionalExpression assumeExpr = Expression.IfThen(Expression.Not(expressionExprConv), trueExpr);
                // This exception instance is built once at compile time and is the one thrown
                // whenever the validation result is not a boolean cell.
                Expression idExpr = Expression.Throw(Expression.Constant(new Exception("Formula field or value is not a boolean.")));
                // Checks the cell kind first, so the boolean conversion only runs inside the
                // branch where IsBoolean holds.
                ConditionalExpression gExpressionExprConv = Expression.IfThenElse(CompileHelpers.CellExpressions.IsBoolean(block.resultExpression), assumeExpr, idExpr);
                // The guard is both the block's result and its only assign expression, so it runs
                // as a statement when the assign expressions are laid out. The validation and
                // message blocks are merged beneath it.
                return Tuple.Create(variables, ExpressionBlockModule.merge(new ExpressionBlock(gExpressionExprConv, FSharpList<ParameterExpression>.Empty, FSharpList<Expression>.Cons(gExpressionExprConv, FSharpList<Expression>.Empty)), ExpressionBlockModule.merge(messageBlock, block)));
            }
            else
            {
                // Any statement that is not Assume is treated as Assign.
                assignStmt assign = ((assignStmt)statement);
                String str = assign._variableName;
                AstNodeInfo assignNode = assign._assignExpr;
                block = Compiler.CompileNode(fieldVariables, variables, assignNode);
                Expression expressionExprConv = block.resultExpression;
                // The name is bound to the compiled expression itself rather than to a parameter,
                // so each later Variable node for that name reuses this expression. Map.Add
                // replaces a previous binding of the same name.
                return Tuple.Create(MapModule.Add(str, expressionExprConv, variables), block);
            }
        }

        /// <summary>
        /// Folds the statements in list order, starting from an empty variable map and an empty
        /// block. For example, [x = 1; y = x] lets y's node find x in the map.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1})]
        internal static Tuple<FSharpMap<String, Expression>, ExpressionBlock> CompileStatements(global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>> fieldVariables, global::Microsoft.FSharp.Collections.FSharpList<global::Morph.DataServices.Expressions.Parsing.Statement> statements) {
            return ListModule.Fold<Statement, Tuple<FSharpMap<String, Expression>, ExpressionBlock>>(new StatementFoldStep(fieldVariables), new Tuple<FSharpMap<String, Expression>, ExpressionBlock>(MapModule.Empty<String, Expression>(), ExpressionBlockModule.empty), statements);
        }

        /// <summary>
        /// Builds a guarded read of one field for the current row: the dataset's cell at the field
        /// index and row index, replaced by an out-of-bounds error cell when the read reports an
        /// error.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1})]
        internal static ExpressionBlock CompileFieldReference(LambdaParameters parameters, FormulaFieldInfo fieldInfo) {
            var fieldIndex = fieldInfo.fieldIndex;
            ConstantExpression fieldIndexExpr = Expression.Constant(fieldIndex);
            // The field index is embedded as a constant, and the dataset and row index come from
            // the lambda parameters.
            ExpressionBlock blockCell = ExpressionBlockModule.create(datasetExprs.GetCell(parameters.Dataset, fieldIndexExpr, parameters.RowIndex));
            Lazy<Expression> blockCellErrorLazy = LazyExtensions.Create<Expression>(new FieldErrorFactory(fieldInfo));
            Lazy<Expression> blockCellValueLazy = LazyExtensions.Create<Expression>(new FieldValueThunk(blockCell));
            // Both branches are handed over as lazy values, so the error cell and the value
            // expression are only built if CommonExpressions.Condition forces them.
            Expression cellExpr = CompileHelpers.CommonExpressions.Condition(CompileHelpers.CellExpressions.IsError(blockCell.resultExpression), blockCellErrorLazy, blockCellValueLazy);
            ExpressionBlock cellExprBlock = ExpressionBlockModule.create(cellExpr);
            // The conditional block is the first argument to merge and the raw cell-read block the
            // second.
            return ExpressionBlockModule.merge(cellExprBlock, blockCell);
        }

        /// <summary>
        /// Folds each field name listed in the meta info into a map from name to guarded field-read
        /// expression, accumulating one merged block across all fields.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1, 1})]
        internal static Tuple<FSharpMap<String, Expression>, ExpressionBlock> CompileFieldSet(global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, FormulaFieldInfo> fieldInfos, LambdaParameters parameters, FormulaMetaInfo metaInfo) {
            var fieldNameSet = metaInfo.fieldNames;
            return SeqModule.Fold<String, Tuple<FSharpMap<String, Expression>, ExpressionBlock>>(new FieldFoldStep(fieldInfos, parameters), new Tuple<FSharpMap<String, Expression>, ExpressionBlock>(MapModule.Empty<String, Expression>(), ExpressionBlockModule.empty), fieldNameSet);
        }

        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1})]
        internal static ExpressionBlock CompileFormula(global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::System.Linq.Expressions.Expression>> fieldVariables, global::Morph.DataServices.Expressions.Parsing.ParsedFormula formula) {
            FSharpList<Statement> statements = formula.statementList;
            // A non-null tail means the F# list is non-empty; the empty list is the only node with
            // a null tail.
            if (statements.TailOrNull != null)
            {
                AstNodeInfo astNode = formula.resultNode;
                Tuple<FSharpMap<String, Expression>, ExpressionBlock> matchValue = Compiler.CompileStatements(fieldVariables, statements);
                FSharpMap<String, Expression> variables = matchValue.Item1;
                ExpressionBlock statementsConv = matchValue.Item2;
                ExpressionBlock bodyConv = Compiler.CompileNode(fieldVariables, variables, astNode);
                // The result node is compiled against the variables left by all statements, and
                // its block is the first argument to merge, ahead of the statement blocks.
                return ExpressionBlockModule.merge(bodyConv, statementsConv);
            }
            else
            {
                AstNodeInfo astNode = formula.resultNode;
                // With no statements, the result node sees an empty variable map, so any Variable
                // node throws.
                return Compiler.CompileNode(fieldVariables, MapModule.Empty<String, Expression>(), astNode);
            }
        }

        /// <summary>
        /// Compiles field reads first so their map can be passed as Some to the formula, then
        /// merges the formula body with the field-read block.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1, 1, 1})]
        internal static ExpressionBlock CompileWithFields(global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, FormulaFieldInfo> fieldInfos, FormulaMetaInfo metaInfo, LambdaParameters parameters, global::Morph.DataServices.Expressions.Parsing.ParsedFormula formula) {
            Tuple<FSharpMap<String, Expression>, ExpressionBlock> matchValue = Compiler.CompileFieldSet(fieldInfos, parameters, metaInfo);
            FSharpMap<String, Expression> fieldVariablesDict = matchValue.Item1;
            ExpressionBlock fieldVariablesBlock = matchValue.Item2;
            ExpressionBlock body = Compiler.CompileFormula(FSharpOption<FSharpMap<String, Expression>>.Some(fieldVariablesDict), formula);
            return ExpressionBlockModule.merge(body, fieldVariablesBlock);
        }

        /// <summary>
        /// Public entry for per-row evaluation: returns a delegate taking a row index and a dataset
        /// and yielding the formula's Cell.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new[] {1, 1, 1})]
        public static Func<int, Dataset, Cell> compile(FormulaContext expressionContext, FormulaMetaInfo metaInfo, global::Morph.DataServices.Expressions.Parsing.ParsedFormula formula) {
            // A context without a dataset (None, represented as null) is handed to
            // Helper.systemfail before contextDataset.Value is read.
            if (expressionContext.contextDataset == null)
            {
                Helper.systemfail<Unit>("Global rules omitted!");
            }
            ParameterExpression datasetParameter = Expression.Parameter(typeof(Dataset), "dataset");
            ParameterExpression rowIndexParameter = Expression.Parameter(typeof(int), "rowIndex");
            LambdaParameters parameters = new LambdaParameters(datasetParameter, rowIndexParameter);
            ExpressionBlock block = Compiler.CompileWithFields(expressionContext.contextDataset.Value, metaInfo, parameters, formula);
            // The assign expressions come first and the result expression last, because
            // Expression.Block yields the value of its final expression.
            FSharpList<Expression> expressions = global::Microsoft.FSharp.Core.Operators.op_Append<Expression>(block.assignExpressions, FSharpList<Expression>.Cons(block.resultExpression, FSharpList<Expression>.Empty));
            BlockExpression body = Expression.Block(block.declaredVariables, expressions);
            // Parameter order is rowIndex then dataset, matching Func<int, Dataset, Cell>;
            // swapping them would fail lambda type checking.
            return Expression.Lambda<Func<int, Dataset, Cell>>(body, new ParameterExpression[] { parameters.rowIndexParameter, parameters.datasetParameter }).Compile();
        }

        /// <summary>
        /// Public entry for formulas evaluated without any dataset, producing a parameterless
        /// delegate.
        /// </summary>
        public static Func<Cell> compileGlobal(global::Morph.DataServices.Expressions.Parsing.ParsedFormula formula) {
            // Passing None for the field map makes every field reference node fail during
            // compilation.
            ExpressionBlock block = Compiler.CompileFormula(null, formula);
            FSharpList<Expression> expressions = global::Microsoft.FSharp.Core.Operators.op_Append<Expression>(block.assignExpressions, FSharpList<Expression>.Cons(block.resultExpression, FSharpList<Expression>.Empty));
            BlockExpression body = Expression.Block(block.declaredVariables, expressions);
            return Expression.Lambda<Func<Cell>>(body, Array.Empty<ParameterExpression>()).Compile();
        }
    }
}

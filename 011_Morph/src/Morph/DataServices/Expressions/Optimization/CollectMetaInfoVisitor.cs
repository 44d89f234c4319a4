/*
 * Builds a FormulaMetaInfo summary of a parsed formula by walking its expression tree and
 * statement list. visit merges the meta of the assert0 statements, folded left to right through
 * StatementMetaInfoFolder, with the meta of the assert expression. visitAST turns field, parameter
 * and variable references into single-item meta, recurses into regular call arguments and combines
 * them with MetaInfoMerger, and treats develop-and-call operations as formula developments. Both
 * folds start from FormulaMetaInfoModule.empty.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using Morph.FSContracts;
using Morph.FSContracts.Types;
using Morph.DataServices.MacroAPI;
using Morph.DataServices.Contracts;
using Morph.DataServices.Contracts.Config;
using Morph.DataServices.Expressions.Parsing;
using Morph.DataServices.Expressions.Evaluation;


namespace Morph.DataServices.Expressions.Optimization
{
/// <summary>
/// Module that has visitor to create meta description of expression AST.
/// </summary>
public static class CollectMetaInfoVisitor
{

	/// <summary>
	/// Visits the abstract sintax tree collecting meta information.
	/// </summary>
	public static FormulaMetaInfo visitAST(AstNodeInfo ast)
	{
		// The loop lets a special call that is not develop-and-call pass straight to its argument
		// without a recursive call; every other branch returns.
		while (true)
		{
			var node = ast.node;

			if (node is AstNode.RefField refField)
				return FormulaMetaInfoModule.fromField(refField.fieldName);

			if (node is AstNode.RefParam refParam)
				return FormulaMetaInfoModule.fromParameter(refParam.paramName);

			if (node is AstNode.Variable variable)
				return FormulaMetaInfoModule.fromUsedVariable(variable.variableName);

			if (node is AstNode.SpecialOperationCall specCall)
			{
				var argument1 = specCall.item2;
				if (specCall.item1.IsDevelopAndCall)
				{
					var arg = argument1.node;
					// A literal text argument is recorded as the developed formula text itself,
					// with no further visiting.
					if (arg is AstNode.Argument argument && argument.value is Cell.Text formulaBeingDeveloped)
						return FormulaMetaInfoModule.fromFormula(formulaBeingDeveloped.Item);

					// Any other argument is visited, and the result is copied with
					// callsDynamicallyWhenEvaluates set to true.
					var info = visitAST(argument1);
					return new FormulaMetaInfo(info.referencedFields, info.referencedParameters, info.assignedVars, info.usedVariables, info.developedFormulas, true, info.functionsCalledTotal, info.functionsCalledDirect, info.additionalInfo);
				}

				// Other special operations add nothing of their own; only their second item is
				// examined.
				ast = argument1;
				continue;
			}

			if (node is AstNode.RegularOperationCall opCall)
			{
				var opInfo = opCall.operationInfo;
				var args = opCall.arguments;

				var empty = FormulaMetaInfoModule.empty;
				// isConstantValue fills both functionsCalledTotal and functionsCalledDirect for
				// this call node, while every other field comes from empty.
				var opcallCommand = opInfo.isConstantValue;

				var metaInfoOfOperationCall = new FormulaMetaInfo(empty.referencedFields, empty.referencedParameters, empty.assignedVars, empty.usedVariables, empty.developedFormulas, empty.callsDynamicallyWhenEvaluates, opcallCommand, opcallCommand, empty.additionalInfo);

				var childMeta = ArrayModule.Map(FSharpFunc<AstNodeInfo, FormulaMetaInfo>.FromConverter(new Converter<AstNodeInfo, FormulaMetaInfo>(visitAST)), args);

				// The fold starts from the call's own meta and merges each argument's meta in
				// array order, so a call with no arguments yields just the call's meta.
				return ArrayModule.Fold<FormulaMetaInfo, FormulaMetaInfo>(MetaInfoMerger.Instance, metaInfoOfOperationCall, childMeta);
			}

			// Any other node kind contributes empty meta.
			return FormulaMetaInfoModule.empty;
		}
	}

	internal static FormulaMetaInfo StatementMetaInfo(Statement s)
	{
		if (s is Statement.Assume assume)
		{
			var testMeta = visitAST(assume.expressionToValidate);
			return FormulaMetaInfoModule.merge(visitAST(assume.errorMessageExpr), testMeta);
		}

		// Every statement that is not Assume is cast to Assign, so any other statement kind throws
		// InvalidCastException.
		var assign = (Statement.Assign)s;
		var variableName = assign.variableName;
		var meta = visitAST(assign.assignExpr);
		// assignedVars becomes a singleton of the assigned name, replacing whatever the
		// expression's own meta held there.
		return new FormulaMetaInfo(meta.referencedFields, meta.referencedParameters, SetModule.Singleton(variableName), meta.usedVariables, meta.developedFormulas, meta.callsDynamicallyWhenEvaluates, meta.functionsCalledTotal, meta.functionsCalledDirect, meta.additionalInfo);
	}

	internal static FormulaMetaInfo StatementListMetaInfo(FSharpList<Statement> assert0)
	{
		return ListModule.Fold<Statement, FormulaMetaInfo>(StatementMetaInfoFolder.Instance, FormulaMetaInfoModule.empty, assert0);
	}


	/// <summary>
	/// Visits the whole formula collecting meta information.
	/// </summary>
	public static FormulaMetaInfo visit(ParsedFormula formula)
	{
		var metaFromAssert0 = StatementListMetaInfo(formula.assert0);
		var metaFromAssert = visitAST(formula.assert);
		return FormulaMetaInfoModule.merge(metaFromAssert0, metaFromAssert);
	}

	[Serializable]
	internal sealed class MetaInfoMerger : OptimizedClosures.FSharpFunc<FormulaMetaInfo, FormulaMetaInfo, FormulaMetaInfo>
	{
		/// <summary>
		/// One stateless shared instance serves every fold.
		/// </summary>
		internal static readonly MetaInfoMerger Instance = new MetaInfoMerger();

		internal MetaInfoMerger()
		{
		}

		public override FormulaMetaInfo Invoke(FormulaMetaInfo a, FormulaMetaInfo b)
		{
			return FormulaMetaInfoModule.merge(a, b);
		}
	}

	[Serializable]
	internal sealed class StatementMetaInfoFolder : OptimizedClosures.FSharpFunc<FormulaMetaInfo, Statement, FormulaMetaInfo>
	{
		internal static readonly StatementMetaInfoFolder Instance = new StatementMetaInfoFolder();

		internal StatementMetaInfoFolder()
		{
		}

		/// <summary>
		/// The accumulated meta is merged first, then this statement's meta.
		/// </summary>
		public override FormulaMetaInfo Invoke(FormulaMetaInfo metaInfo, Statement statement)
		{
			var statMeta = StatementMetaInfo(statement);
			return FormulaMetaInfoModule.merge(metaInfo, statMeta);
		}
	}
}
}

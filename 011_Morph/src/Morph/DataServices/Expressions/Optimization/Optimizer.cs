using System;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Parsing;

namespace Morph.DataServices.Expressions.Optimization
{
    /// <summary>
    /// The checks and the constant pass between parsing and compiling. optimize serves row
    /// formulas, optimizeGlobal formulas without a row; both give the meta info the compiler reads
    /// (the fields to load) with the optimized formula.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Optimizer
    {
        private static FSharpResult<Tuple<FormulaMetaInfo, ParsedFormula>, FormulaErrorInfo<OptimizationError>> Error(FormulaErrorInfo<OptimizationError> error) =>
            FSharpResult<Tuple<FormulaMetaInfo, ParsedFormula>, FormulaErrorInfo<OptimizationError>>.NewError(error);

        /// <summary>
        /// The function usage check, the constant pass, then the field check, which runs on the
        /// optimized formula so that it also sees the fields of formulas nested through eval.
        /// </summary>
        private static FSharpResult<Tuple<FormulaMetaInfo, ParsedFormula>, FormulaErrorInfo<OptimizationError>> Run(FormulaContext context, ParsedFormula formula, Func<ParsedFormula, FSharpOption<FormulaErrorInfo<OptimizationError>>> fieldCheck)
        {
            var usage = InvalidFunctionUsageVisitor.visit(formula);
            if (usage.IsError)
                return Error(new FormulaErrorInfo<OptimizationError>(OptimizationError.NewInvalidFunctionUsageError(usage.ErrorValue.ErrorValue), usage.ErrorValue.LocationDetail));
            var constant = CalculateConstantVisitor.visit(context, usage.ResultValue);
            if (constant.IsError) return Error(constant.ErrorValue);
            var optimized = constant.ResultValue.Item1;
            var fieldError = fieldCheck(optimized);
            if (fieldError != null) return Error(fieldError.Value);
            var meta = FormulaMetaInfoModule.merge(CollectMetaInfoVisitor.visit(optimized), constant.ResultValue.Item2);
            return FSharpResult<Tuple<FormulaMetaInfo, ParsedFormula>, FormulaErrorInfo<OptimizationError>>.NewOk(Tuple.Create(meta, optimized));
        }

        /// <summary>
        /// Checks the function usage and, when the context has a dataset, that every field exists
        /// in it; then resolves the constants.
        /// </summary>
        public static FSharpResult<Tuple<FormulaMetaInfo, ParsedFormula>, FormulaErrorInfo<OptimizationError>> optimize(FormulaContext context, ParsedFormula formula) =>
            Run(context, formula, optimized => context.contextDataset == null ? null : MissingFieldUsageVisitor.visit(context.contextDataset.Value, optimized));

        /// <summary>
        /// As optimize, but a field reference is an error: a global formula has no row.
        /// </summary>
        public static FSharpResult<Tuple<FormulaMetaInfo, ParsedFormula>, FormulaErrorInfo<OptimizationError>> optimizeGlobal(FormulaContext context, ParsedFormula formula) =>
            Run(context, formula, optimized => NoFieldUsageVisitor.visit(context, optimized));
    }
}

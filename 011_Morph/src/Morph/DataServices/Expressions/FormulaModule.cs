/*
 * Turns formula text into compiled formulas, metadata and readable error messages. Each public
 * entry point lexes and parses the text with an empty name list and maps any ParseError to
 * FormulaErrorInfo. Compilation then passes the parsed tree through the optimizer and hands the
 * optimizer's meta info and rewritten tree to the compiler. Metadata queries instead run
 * CollectMetaInfoVisitor and, in some calls, CalculateConstantVisitor against the given context.
 * Errors stay inside FSharpResult values until handleError, the formatting helpers or the nested
 * FSharpFunc classes turn them into exceptions, strings or FormulaErrorInfo<string>.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Compilation;
using Morph.DataServices.Expressions.Lexing;
using Morph.DataServices.Expressions.Optimization;
using Morph.DataServices.Expressions.Parsing;
using Morph.FSContracts;
using static Morph.FSContracts.Helper;

using Unit = Microsoft.FSharp.Core.Unit;

namespace Morph.DataServices.Expressions
{
    /// <summary>
    /// Marked as an F# module, so F# callers see these static members as module functions rather
    /// than as class methods.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class FormulaModule
    {
        /// <summary>
        /// Runs parse, then optimize, then compile, and stops at the first failure. A parse failure
        /// is mapped through fromParse and an optimizer failure through fromOptimization, so both
        /// reach the caller as FormulaErrorInfo&lt;FormulaError&gt;. If the optimizer returns an
        /// error, for example a CannotFindField case, Compiler.compile is never called.
        /// </summary>
        public static FSharpResult<Formula, FormulaErrorInfo<FormulaError>>
            compile(FormulaContext context, string formulaText) =>
            result.Bind(
                ResultModule.MapError(
                    FuncConvert.FromFunc<ParseError, FormulaErrorInfo<FormulaError>>(FormulaErrorModule.fromParse),
                    Parser.parseFormula(
                        new ParserContext(ListModule.Empty<string>(), LexerModule.create(formulaText)))
                ),
                FuncConvert.FromFunc((ParsedFormula a) =>
                    result.Bind(
                        ResultModule.MapError(FormulaErrorModule.fromOptimization, Optimizer.optimize(context, a)),
                        FuncConvert.FromFunc((Tuple<FormulaMetaInfo, ParsedFormula> b) => {
                            // Item1 is the optimizer's meta info and Item2 its rewritten tree. The
                            // compiler gets both, and the meta info is kept in the Formula next to
                            // the compiled code.
                            var compiledFormula = Compiler.compile(context, b.Item1, b.Item2);
                            return FSharpResult<Formula, FormulaErrorInfo<FormulaError>>.NewOk(
                                new Formula(b.Item1, compiledFormula));
                        })
                    )
                )
            );

        /// <summary>
        /// Uses the same pipeline as compile, but with optimizeGlobal and compileGlobal, so the
        /// checks for global formulas apply and the result is a GlobalFormula.
        /// </summary>
        public static FSharpResult<GlobalFormula, FormulaErrorInfo<FormulaError>>
            compileGlobal(FormulaContext context, string formulaText) =>
            result.Bind(
                ResultModule.MapError(
                    FuncConvert.FromFunc<ParseError, FormulaErrorInfo<FormulaError>>(FormulaErrorModule.fromParse),
                    Parser.parseFormula(
                        new ParserContext(
                            ListModule.Empty<string>(), LexerModule.create(formulaText)))
                ),
                FuncConvert.FromFunc((ParsedFormula a) =>
                    result.Bind(
                        ResultModule.MapError(FormulaErrorModule.fromOptimization, Optimizer.optimizeGlobal(context, a)),
                        FuncConvert.FromFunc((Tuple<FormulaMetaInfo, ParsedFormula> b) => {
                            // Unlike compile, no context or meta info is passed to the compiler
                            // here. Anything that depends on the context must already have been
                            // handled by optimizeGlobal, and the meta info goes only into the
                            // GlobalFormula.
                            var compiledFormula = Compiler.compileGlobal(b.Item2);
                            return FSharpResult<GlobalFormula, FormulaErrorInfo<FormulaError>>.NewOk(
                                new GlobalFormula(b.Item1, compiledFormula));
                        })
                    )
                )
            );

        /// <summary>
        /// Builds a field reference by wrapping the name in square brackets, so "Price" is compiled
        /// as the text "[Price]" with all the usual parse and optimize checks.
        /// </summary>
        public static FSharpResult<Formula, FormulaErrorInfo<FormulaError>>
            fromColumnName(FormulaContext context, string columnName) =>
            compile(context, $"[{columnName}]");

        /// <summary>
        /// Skips parsing entirely. The formula has empty meta info and ignores both of its
        /// arguments, always returning the same cell.
        /// </summary>
        public static Formula fromCell(Cell cell) =>
            new Formula(FormulaMetaInfoModule.empty, ((_, __) => cell));

        /// <summary>
        /// Runs only the lexer and parser, so optimizer problems such as unknown fields are not
        /// reported. Returns Some with the mapped error, or null for success, which is how F#
        /// represents None.
        /// </summary>
        public static FSharpOption<FormulaErrorInfo<FormulaError>>
            getParseError(string formulaText) =>
            ResultModule.MapError(
                    FuncConvert.FromFunc<ParseError, FormulaErrorInfo<FormulaError>>(FormulaErrorModule.fromParse),
                    Parser.parseFormula(
                        new ParserContext(ListModule.Empty<string>(), LexerModule.create(formulaText)))
                ) switch {
                    { IsError: true } e =>
                        FSharpOption<FormulaErrorInfo<FormulaError>>.Some(e.ErrorValue),
                    _ =>
                        null
                };

        /// <summary>
        /// Resolves metadata for a formula that contains nested formulas. If every parameter name
        /// in the raw meta info exists in context.contextParameters, the constant visitor is run
        /// and its result is handled in one of three ways. An empty parameter set passes this check
        /// trivially. If any name is missing, the raw info is returned unevaluated with the field
        /// after usedVariables replaced by a set holding only formulaText. The Unit argument is
        /// ignored, and the caller passes null.
        /// </summary>
        internal static FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>> ResolveParameterMetaInfo(
            FormulaContext context,
            string formulaText,
            ParsedFormula parsedFormula,
            FormulaMetaInfo metaInfoRaw,
            Unit _) =>
            SetModule.ForAll(
                FuncConvert.FromFunc<string, bool>(p => context.contextParameters.ContainsKey(p)),
                metaInfoRaw.parameterNames)
                ? CalculateConstantVisitor.visit(context, parsedFormula) switch {
                        {
                            IsError: true,
                            ErrorValue: {
                                // A ParameterNotEvaluated error counts as success. The named
                                // parameter's meta info is merged with the raw info, again with
                                // formulaText as the single entry in that field, so the formula
                                // still yields metadata. When the visitor succeeds, its meta info
                                // is merged ahead of the raw info. Any other error is mapped
                                // through fromOptimization.
                                ErrorValue: OptimizationError.ParameterNotEvaluated { _parameterName: var parameterName }
                            }
                        } => FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>.NewOk(FormulaMetaInfoModule.merge(
                            FormulaMetaInfoModule.fromParameter(parameterName),
                            new FormulaMetaInfo(
                                metaInfoRaw.parameterNames,
                                metaInfoRaw.fieldNames,
                                metaInfoRaw.declaredVariables,
                                metaInfoRaw.usedVariables,
                                SetModule.Singleton(formulaText),
                                metaInfoRaw.hasNestedFormula,
                                metaInfoRaw.isConstant,
                                metaInfoRaw.isDeterministic,
                                metaInfoRaw.warnings
                            )
                        )),
                        { IsOk: true } tuple =>
                            FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>.NewOk(
                                FormulaMetaInfoModule.merge(tuple.ResultValue.Item2, metaInfoRaw)),
                        var error =>
                            FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>.NewError(
                                FormulaErrorModule.fromOptimization.Invoke(error.ErrorValue))
                    }
                : FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>.NewOk(new FormulaMetaInfo(
                    metaInfoRaw.parameterNames,
                    metaInfoRaw.fieldNames,
                    metaInfoRaw.declaredVariables,
                    metaInfoRaw.usedVariables,
                    SetModule.Singleton(formulaText),
                    metaInfoRaw.hasNestedFormula,
                    metaInfoRaw.isConstant,
                    metaInfoRaw.isDeterministic,
                    metaInfoRaw.warnings
                    )
                );

        /// <summary>
        /// Parses the text and collects raw metadata. The context is used only when that metadata
        /// reports a nested formula; plain formulas return the raw info without any evaluation.
        /// </summary>
        public static FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>
            getMetaInfoForRootFormula(FormulaContext context, string formulaText) =>
            result.Bind(
                ResultModule.MapError(
                    FuncConvert.FromFunc<ParseError, FormulaErrorInfo<FormulaError>>(FormulaErrorModule.fromParse),
                    Parser.parseFormula(
                        new ParserContext(ListModule.Empty<string>(), LexerModule.create(formulaText)))
                ),
                FuncConvert.FromFunc((ParsedFormula a) => {
                    // Collects names, variables and flags from the tree alone; this step does not
                    // look at the context.
                    FormulaMetaInfo metaInfoRaw = CollectMetaInfoVisitor.visit(a);

                    if (metaInfoRaw.hasNestedFormula) {
                        // Only nested formulas need parameter resolution against the context.
                        // Passing null satisfies the ignored Unit parameter.
                        return ResolveParameterMetaInfo(context, formulaText, a, metaInfoRaw, null);
                    }

                    return FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>.NewOk(metaInfoRaw);
                })
            );

        /// <summary>
        /// Unlike getMetaInfoForRootFormula, this always runs CalculateConstantVisitor, so any
        /// optimization error, such as an unknown parameter, makes the whole call fail.
        /// </summary>
        public static FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>
            getMetaInfo(FormulaContext context, string formulaText) =>
            result.Bind(
                ResultModule.MapError(
                    FuncConvert.FromFunc<ParseError, FormulaErrorInfo<FormulaError>>(FormulaErrorModule.fromParse),
                    Parser.parseFormula(
                        new ParserContext(ListModule.Empty<string>(), LexerModule.create(formulaText)))
                ),
                FuncConvert.FromFunc((ParsedFormula a) => {
                    FormulaMetaInfo metaInfoRaw = CollectMetaInfoVisitor.visit(a);

                    // On success the raw info is merged first and the visitor's info second. This
                    // order is the reverse of the one used in ResolveParameterMetaInfo.
                    return result.Bind(
                        ResultModule.MapError(
                            FormulaErrorModule.fromOptimization, CalculateConstantVisitor.visit(context, a)),
                        FuncConvert.FromFunc((Tuple<ParsedFormula, FormulaMetaInfo> b) =>
                            FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>.NewOk(
                                FormulaMetaInfoModule.merge(metaInfoRaw, b.Item2)))
                    );
                })
            );

        /// <summary>
        /// Runs parsing and metadata collection only, with no context, so the names it reports are
        /// not checked against known fields or parameters. A parse error is the only possible
        /// failure.
        /// </summary>
        public static FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>
            getDeclarationMetaInfo(string formulaText) =>
            result.Bind(
                ResultModule.MapError(
                    FuncConvert.FromFunc<ParseError, FormulaErrorInfo<FormulaError>>(FormulaErrorModule.fromParse),
                    Parser.parseFormula(
                        new ParserContext(ListModule.Empty<string>(), LexerModule.create(formulaText)))
                ),
                FuncConvert.FromFunc((ParsedFormula a) =>
                    FSharpResult<FormulaMetaInfo, FormulaErrorInfo<FormulaError>>.NewOk(CollectMetaInfoVisitor.visit(a)))
            );

        /// <summary>
        /// Converts the zero-based startPosition to a one-based position for users, so a
        /// startPosition of 0 is shown as "position 1".
        /// </summary>
        internal static string FormatLocation(FormulaLocation location) =>
            $"position {location.startPosition + 1}";

        /// <summary>
        /// Casts the error to the ParserError case without checking first. It is reached from
        /// FormatFormulaError only after the lexer and optimization cases have been matched, which
        /// keeps the cast valid there. The Unit argument is ignored. When a separator token type
        /// was expected, only the actual token is named.
        /// </summary>
        internal static string FormatParserError(FormulaError error, Unit _) =>
            ((FormulaError.ParserError)error).item switch
            {
                ParserError.UnexpectedTokenType
                        { _expectedTokenType: var expectedTokenType, _actualToken: var actualToken } =>
                    expectedTokenType switch {
                        TokenType._Separator { } =>
                            $"Unexpected token {TokenModule.displayName(actualToken)}",
                        TokenType.ExactToken { item: var token } =>
                            $"Expected {TokenModule.displayName(token)}, but {TokenModule.displayName(actualToken)} found"
                    },
                ParserError.ExpectedOperand { _actualToken: var actualToken } =>
                    $"Unexpected {TokenModule.displayName(actualToken)}",
                ParserError.ExpectedVarToken { _actualToken: var actualToken } =>
                    $"Expected identifier, but {TokenModule.displayName(actualToken)} found",
                { IsExpectedParamToken: true } =>
                    "Expected identifier, but brackets found",
                ParserError.UnknownFunction { _functionName: var functionName } =>
                    $"Unknown function: {functionName}",
                ParserError.DuplicateVariableDeclaration { _variableName: var variableName } =>
                    $"Duplicate variable declaration: {variableName}",
                ParserError.UnknownVariable { _variableName: var variableName } =>
                    $"Unknown variable: {variableName}",
                ParserError.CannotFindSignature
                        { _functionName: var functionName, _availableArgsNumber: var availableArgsNumber } =>
                    availableArgsNumber switch {
                        [var singleNumber] =>
                            $"Function {functionName} only has a signature with {singleNumber} "
                            + (singleNumber == 1 ? "parameter" : "parameters"),
                        _ =>
                            "Function "
                            + functionName
                            + " only has signatures with "
                            + string.Join(", ", ArrayModule.GetSubArray(availableArgsNumber, 0, availableArgsNumber.Length - 1))
                            + " and "
                            + availableArgsNumber[availableArgsNumber.Length - 1]
                            + " parameters"
                    },
                _ =>
                    FormatStringSource.awh(-1288352416)
            };

        /// <summary>
        /// Maps each FormulaError to a user-facing message. Lexer and optimization cases are
        /// matched here, and everything else falls through to FormatParserError. The four internal
        /// lexer states produce generic internal-error texts. A lexer or optimization case not
        /// listed here throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string FormatFormulaError(FormulaError error) =>
            error switch
            {
                FormulaError.LexerError { Item: var e } =>
                    e switch
                    {
                        { IsDataLexerError: true } =>
                            "internal error during parsing",
                        { IsUnexpectedChar: true } =>
                            "internal error (unexpected character during lexical analysis)",
                        { IsInvalidTokenStateOnEndToken: true } =>
                            "internal error (unexpected character during lexical analysis)",
                        { IsInvalidTokenStateOnNextChar: true } =>
                            "internal error (unexpected character during lexical analysis)",
                        { IsInvalidValue: true } =>
                            "String could not be converted into valid value",
                        { IsInvalidStringQuote: true } =>
                            "Invalid closing quote of a string value (must be ' or \")",
                        { IsUnexpectedNewLineInString: true } =>
                            "Unexpected linebreak inside a string value",
                        { IsEndOfInputInString: true } =>
                            "Unexpected end of formula inside a string value",
                        { IsInvalidCharInEscapeSequence: true } =>
                            "Invalid char in escape sequence",
                        { IsInvalidUnicodeCodepoint: true } =>
                            "Invalid unicode codepoint",
                        _ =>
                            throw new ArgumentOutOfRangeException(nameof(e))
                    },
                FormulaError.OptimizationError { item: var e } =>
                    e switch
                    {
                        { IsFieldNameReference: true } =>
                            "Cannot find variable or parameter with name",
                        OptimizationError.CannotParseEvalFormula { item: var parseError } =>
                            $"{FormatFormulaError(FormulaErrorModule.fromParse(parseError).ErrorValue)}",
                        { IsCannotCoerceTypeError: true } =>
                            "Cannot coerce type",
                        OptimizationError.CannotFindField
                                { _fieldName: var fieldName } =>
                            $"Cannot find field named [{fieldName}]",
                        { IsIntegerParameterExpected: true } =>
                            "Aggregate column argument should be an integer",
                        OptimizationError.FieldReferenceInGlobalFormula
                                { _fieldName: var fieldName } =>
                            $"Global variables cannot reference individual fields such as [{fieldName}]",
                        OptimizationError.CannotFindParameter { _parameterName: var parameterName } =>
                            $"Cannot find parameter \"{parameterName}\"",
                        OptimizationError.ParameterNotEvaluated { _parameterName: var parameterName } =>
                            PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
                                new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(
                                    FormatStringSource.awh(-1288343195)))
                                .Invoke(parameterName),
                        { IsContainsArrayNotInSignature: true } =>
                            "Function signatures should not contain an array",
                        OptimizationError.InvalidFunctionUsageError { item: var usageError } => usageError switch
                        {
                            Library.InvalidFunctionUsageError.MetaDataUnknownKeyword {
                                // This inner switch has no default arm, so an
                                // InvalidFunctionUsageError case not listed here makes the switch
                                // expression throw at runtime. The CannotParseEvalFormula arm
                                // above formats the nested parse error recursively, but it keeps
                                // only the error value and drops that error's location.
                                _keyword: var keyword
                            } =>
                                $"Unknown keyword in meta function {keyword}",
                            Library.InvalidFunctionUsageError.SystemUnknownKeyword { _keyword: var keyword } =>
                                $"Unknown system keyword !{keyword}",
                            Library.InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter
                                    { _functionName: var functionName } =>
                                $"Function {functionName} must be called with a constant value in its second last argument"
                        },
                        _ =>
                            throw new ArgumentOutOfRangeException(nameof(e))
                    },
                _ =>
                    FormatParserError(error, null)
            };

        /// <summary>
        /// Only the variable name is used, so a warning for variable x reads "x is being
        /// reassigned".
        /// </summary>
        internal static string FormatWarning(
            FormulaWarning warning) =>
            $"{warning._variableName} is being reassigned";


        /// <summary>
        /// Formats the warnings in their existing order, one message each. A null warnings
        /// collection throws ArgumentNullException instead of producing an empty array.
        /// </summary>
        public static string[] getWarningMessages(
            FormulaMetaInfo metaInfo) =>
            metaInfo.warnings switch
            {
                null => throw new ArgumentNullException("Warning is null, are metaInfo fields missing?"),
                var warnings => warnings.Select(a => FormatWarning(a)).ToArray(),
            };

        /// <summary>
        /// An expression-bodied property, so FormulaErrorMessages.ErrorInfoConverter is read again
        /// on every access.
        /// </summary>
        public static FSharpFunc<FormulaErrorInfo<FormulaError>, FormulaErrorInfo<string>> getErrorInfo =>
            FormulaErrorMessages.ErrorInfoConverter;

        /// <summary>
        /// Unwraps an Ok value or throws a plain Exception that combines the message with its
        /// location. For example, an UnknownFunction error for FOO with startPosition 4 gives
        /// "Unknown function: FOO at position 5".
        /// </summary>
        public static A handleError<A>(FSharpResult<A, FormulaErrorInfo<FormulaError>> compileResult) =>
            compileResult switch
            {
                { IsError: true } error =>
                    throw new Exception(
                        $"{FormatFormulaError(error.ErrorValue.ErrorValue)} at {FormatLocation(error.ErrorValue.LocationDetail)}"),
                _ =>
                    compileResult.ResultValue
            };

        /// <summary>
        /// Any parse error gives an empty list, so callers cannot tell invalid text apart from text
        /// that references no fields. The set is converted to a list in the set's sorted order.
        /// </summary>
        public static FSharpList<string> CollectFieldNames(string formulaTxt) =>
            getDeclarationMetaInfo(formulaTxt) switch {
                {
                        IsOk: true, ResultValue: FormulaMetaInfo
                        {
                            fieldNames: var fieldNames
                        }
                    } =>
                    SetModule.ToList(fieldNames),

                _ =>
                    FSharpList<string>.Empty
            };

        /// <summary>
        /// Behaves the same as CollectFieldNames but returns parameter names. A parse failure again
        /// gives an empty list rather than an error.
        /// </summary>
        public static FSharpList<string> CollectParamNames(string formulaTxt) =>
            getDeclarationMetaInfo(formulaTxt) switch {
                {
                        IsOk: true, ResultValue: FormulaMetaInfo
                        {
                            parameterNames: var paramNames
                        }
                    } =>
                    SetModule.ToList(paramNames),

                _ =>
                    FSharpList<string>.Empty
            };

        /// <summary>
        /// Wraps FormatFormulaError as an F# function value so it can be passed where an
        /// FSharpFunc&lt;FormulaError, string&gt; is expected.
        /// </summary>
        [Serializable]
        internal sealed class FormulaErrorToStringFunc : FSharpFunc<FormulaError, string>
        {
            /// <summary>
            /// A single shared instance; the class holds no fields, so one instance serves every
            /// caller.
            /// </summary>
            internal static readonly FormulaErrorToStringFunc Instance = new FormulaErrorToStringFunc();

            internal FormulaErrorToStringFunc()
            {
            }

            public override string Invoke(FormulaError error) =>
                FormatFormulaError(error);
        }

        /// <summary>
        /// Turns FormulaErrorInfo&lt;FormulaError&gt; into FormulaErrorInfo&lt;string&gt; by
        /// replacing only the error value. The location detail is carried over unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ErrorInfoStringMapper : FSharpFunc<FormulaErrorInfo<FormulaError>, FormulaErrorInfo<string>>
        {
            /// <summary>
            /// Converts each error value to text. Used with FormulaErrorToStringFunc.Instance, it
            /// yields the same messages that FormatFormulaError produces.
            /// </summary>
            public FSharpFunc<FormulaError, string> mapFn;

            internal ErrorInfoStringMapper(FSharpFunc<FormulaError, string> mapFn)
            {
                this.mapFn = mapFn;
            }

            /// <summary>
            /// Builds a new info object rather than changing the input; LocationDetail is passed
            /// through as it is.
            /// </summary>
            public override FormulaErrorInfo<string> Invoke(FormulaErrorInfo<FormulaError> errorInfo) =>
                new FormulaErrorInfo<string>(mapFn.Invoke(errorInfo.ErrorValue), errorInfo.LocationDetail);
        }
    }
}

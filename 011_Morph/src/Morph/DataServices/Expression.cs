/*
 * Turns formula compiler results from the F# expression libraries into text for C# callers. Lexer,
 * optimization and parser errors are mapped to messages by switching on the union tags, and those
 * messages are built with curried F# printf formatters. handleError and getErrorInfo combine an
 * error message with its location, and getWarningMessages maps warnings to text. CollectFieldNames
 * and CollectParamNames read names either from compiled declaration metadata or straight from the
 * formula syntax.
 */
using System;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Lexing;
using Morph.DataServices.Expressions.Library;
using Morph.DataServices.Expressions.Optimization;
using Morph.DataServices.Expressions.Parsing;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.DataServices
{
    public static class Expression
    {
        /// <summary>
        /// Builds a one-argument F# sprintf function from a format string, so it can be called from
        /// C# with a single Invoke.
        /// </summary>
        private static FSharpFunc<T, string> Sprintf<T>(string format)
        {
            return PrintfModule.PrintFormatToStringThen<FSharpFunc<T, string>>(
                new PrintfFormat<FSharpFunc<T, string>, Unit, string, string, T>(format));
        }

        /// <summary>
        /// Two-argument version of the formatter, which is curried. Callers apply the arguments one
        /// at a time, as in Invoke(a).Invoke(b), to get the string.
        /// </summary>
        private static FSharpFunc<T1, FSharpFunc<T2, string>> Sprintf<T1, T2>(string format)
        {
            return PrintfModule.PrintFormatToStringThen<FSharpFunc<T1, FSharpFunc<T2, string>>>(
                new PrintfFormat<FSharpFunc<T1, FSharpFunc<T2, string>>, Unit, string, string, Tuple<T1, T2>>(format));
        }

        internal static string FormatLocation(FormulaLocation loc)
        {
            return Sprintf<int>("line %d:").Invoke(loc.Line + 1);
        }

        internal static string FormatParserError(ParserError parserError)
        {
            // Tags 1 to 7 select a specific message. Any other tag, including 0, gets the generic
            // "Parsing Error." text.
            switch (parserError.Tag)
            {
                case 1: { var x = (ParserError.UnexpectedTokenType)parserError;
                    // If a separator was expected, the message names only the token that was
                    // actually found.
                    if (x._expectedTokenType.IsSeparator)
                    {
                        var actualToken = x._actualToken;
                        return Sprintf<string>("unexpected end of %s").Invoke(TokenModule.displayName(actualToken));
                    }
                    else
                    {
                        // Any expected type that is not a separator is cast to ExactToken, so
                        // other token-type kinds reaching this branch would throw
                        // InvalidCastException.
                        var expectedToken = ((TokenType.ExactToken)x._expectedTokenType).Item;
                        var actualToken = x._actualToken;
                        var expectType = TokenModule.displayName(expectedToken);
                        var loc = TokenModule.displayName(actualToken);
                        return Sprintf<string, string>("token error : \nexpect <%s>,\nbut got <%s>.").Invoke(expectType).Invoke(loc);
                    }
                }
                case 2: {
                    var actualToken = ((ParserError.ExpectedVarToken) parserError)._actualToken;
                    return Sprintf<string>("Parsing Error : \nexpect a <variable name> token,\nbut got <%s>.").Invoke(TokenModule.displayName(actualToken));
                }
                case 3: {
                    var actualToken = ((ParserError.ExpectedOperand) parserError)._actualToken;
                    return Sprintf<string>("Parsing Error : \nexpect an <operand token>,\nbut got <%s>.").Invoke(TokenModule.displayName(actualToken));
                }
                case 4: {
                    return "Parsing Error : \nexpect an <start symbol>,\nbut got another thing ";
                }
                case 5: {
                    var name = ((ParserError.UnknownFunction) parserError)._functionName;
                    return Sprintf<string>("Unknown function name: \n<%s>.").Invoke(name);
                }
                case 6: {
                    var name = ((ParserError.DuplicateVariableDeclaration) parserError)._variableName;
                    return Sprintf<string>("Namespace Error : \n<%s> has been occured declartion already.").Invoke(name);
                }
                case 7: { var name = ((ParserError.UnknownVariable) parserError)._variableName;
                    return Sprintf<string>("Variable Error : unkonw variable \n<%s>.").Invoke(name);
                }
                default: {
                    return "Parsing Error.";
                }
            }
        }

        internal static string FormatFormulaError(FormulaError err)
        {
            // Checks the lexer and optimization kinds first; everything else is cast and handed to
            // FormatParserError.
            if (err.IsLexerError)
            {
                var lexerErr = ((FormulaError.LexerError)err).Item;
                // Lexer tags 1 to 8 return fixed labels. Any other tag, including 0, falls to the
                // regex-match label.
                switch (lexerErr.Tag)
                {
                    case 1: { return "FormulaContainsCommet"; }
                    case 2: { return "Formula is empty"; }
                    case 3: { return "InvalidCharacter"; }
                    case 4: { return "FormulaIsTooLong"; }
                    case 5: { return "InvalidDatetimeFormat"; }
                    case 6: { return "NumberOutOfRange"; }
                    case 7: { return "UnmachtedParentheses"; }
                    case 8: { return "CannotRecognizeAsNumber"; }
                    default: { return "ExceptionDuringRegexMatch"; }
                }
            }
            else if (err.IsOptimizationError)
            {
                var errs = ((FormulaError.OptimizationError)err).Item;
                switch (errs.Tag)
                {
                    case 1: { return "CannotParseToConstValue"; }
                    case 2: { return "build-in function, the count of params is incorrect."; }
                    // The nested parse error is wrapped with fromParse and formatted by a
                    // recursive call, so its message is embedded inside this one.
                    case 3: { var parseError = ((OptimizationError.CannotParseEvalFormula) errs).Item;
                        var message = FormatFormulaError(FormulaErrorModule.fromParse(parseError).FormulaError);
                        return Sprintf<string>("Cannot parse eval formula: %s").Invoke(message);
                    }
                    case 4: { return "IfOperatorCondParamCountMisMatch"; }
                    case 5: { var filedNames = ((OptimizationError.CannotFindField) errs)._fieldName;
                        return Sprintf<string>("CannotFindField %s").Invoke(filedNames);
                    }
                    case 6: { var name = ((OptimizationError.CannotFindParameter) errs)._parameterName;
                        return Sprintf<string>("Parameter <%s> cannot be found in the param list.").Invoke(name);
                    }
                    case 7: { var name = ((OptimizationError.ParameterNotEvaluated)errs)._parameterName;
                        return Sprintf<string>("Parameter <%s> have not evogized.").Invoke(name);
                    }
                    case 8: { var name = ((OptimizationError.FieldReferenceInGlobalFormula)errs)._fieldName;
                        return Sprintf<string>("Reference <%s> as field (Global formula context)").Invoke(name);
                    }
                    // Three sub-kinds are handled here. Both unknown-keyword kinds produce the
                    // same reserved-name text, and every remaining sub-kind is cast as a
                    // non-constant last parameter.
                    case 9: { var metaErr = ((OptimizationError.InvalidFunctionUsageError)errs).Item;
                        if (metaErr.IsMetaDataUnknownKeyword)
                        {
                            var keyword = ((InvalidFunctionUsageError.MetaDataUnknownKeyword)metaErr)._keyword;
                            return Sprintf<string>("name <%s> has been used as reserved name").Invoke(keyword);
                        }
                        else if (metaErr.IsSystemUnknownKeyword)
                        {
                            var keyword = ((InvalidFunctionUsageError.SystemUnknownKeyword)metaErr)._keyword;
                            return Sprintf<string>("name <%s> has been used as reserved name").Invoke(keyword);
                        }
                        else
                        {
                            var name = ((InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter)metaErr)._functionName;
                            return Sprintf<string>("function call <%s> get non-const Param.").Invoke(name);
                        }
                    }
                    // Tag 0 and any tag above 9 get only the generic label.
                    default: { return "Optimization Error"; }
                }
            }
            else
            {
                return FormatParserError(((FormulaError.ParserError)err).Item);
            }
        }

        /// <summary>
        /// Uses only the variable name, so every warning is reported as an unused variable.
        /// </summary>
        internal static string FormatWarning(FormulaWarning warning)
        {
            string named = warning._variableName;
            return Sprintf<string>("Unused variable <%s>.").Invoke(named);
        }

        public static string[] getWarningMessages(FormulaMetaInfo metaInfo)
        {
            // A null list throws ArgumentNullException. An empty list gives an empty array.
            var warningList = metaInfo.WarningList;
            if (warningList is null)
            {
                throw new ArgumentNullException("stringWarningList");
            }

            var ret = new string[warningList.Length];
            // Fills the array one-to-one and in order, so message i belongs to warning i.
            for (int i = 0; i <= ret.Length - 1; i++)
            {
                ret[i] = FormatWarning(warningList[i]);
            }

            return ret;
        }

        /// <summary>
        /// Each access to this property creates a new F# function. That function replaces the error
        /// value with its message text and keeps the location unchanged.
        /// </summary>
        public static FSharpFunc<FormulaErrorInfo<FormulaError>, FormulaErrorInfo<string>> getErrorInfo =>
            FuncConvert.FromFunc<FormulaErrorInfo<FormulaError>, FormulaErrorInfo<string>>((err) => new FormulaErrorInfo<string>(FormatFormulaError(err.FormulaError), err.Location));

        /// <summary>
        /// Unwraps a compile result. On failure, the error text and its location are joined into
        /// one exception message.
        /// </summary>
        public static T handleError<T>(FSharpResult<T, FormulaErrorInfo<FormulaError>> compileResult)
        {
            if (compileResult.IsError)
            {
                var err = compileResult.ErrorValue;
                var msg = FormatFormulaError(err.FormulaError);
                var loc = FormatLocation(err.Location);
                var str = Sprintf<string, string>("%s \n %s").Invoke(msg).Invoke(loc);
                throw new Exception(str);
            }
            return compileResult.ResultValue;
        }

        /// <summary>
        /// When isCompiled is true, names come from declaration metadata. Otherwise the raw formula
        /// text is scanned by Syntax.CollectFieldNames.
        /// </summary>
        public static FSharpList<string> CollectFieldNames(bool isCompiled, string formulaTxt)
        {
            if (isCompiled)
            {
                var getDeclarationMetaInfoResult = FormulaModule.getDeclarationMetaInfo(formulaTxt);
                // If reading the metadata fails, the failure is not reported. The method returns
                // an empty list instead, which looks the same as a formula with no fields.
                if (getDeclarationMetaInfoResult.IsOk)
                {
                    var fields = getDeclarationMetaInfoResult.ResultValue.Fields;
                    // The fields are held in an F# Set, so the returned list has no duplicates and
                    // is in ascending order.
                    return SetModule.ToList(fields);
                }

                return ListModule.Empty<string>();
            }
            return Syntax.CollectFieldNames(formulaTxt);
        }

        /// <summary>
        /// Works the same way as CollectFieldNames but reads the Parameters set. A metadata failure
        /// again gives an empty list, and the compiled path returns names with no duplicates in
        /// ascending order.
        /// </summary>
        public static FSharpList<string> CollectParamNames(bool isCompiled, string formulaTxt)
        {
            if (isCompiled)
            {
                var getDeclarationMetaInfoResult = FormulaModule.getDeclarationMetaInfo(formulaTxt);
                if (getDeclarationMetaInfoResult.IsOk)
                {
                    var parameters = getDeclarationMetaInfoResult.ResultValue.Parameters;
                    return SetModule.ToList(parameters);
                }

                return ListModule.Empty<string>();
            }

            // The non-compiled path scans the formula text directly, without building declaration
            // metadata.
            return Syntax.CollectParamNames(formulaTxt);
        }
    }
}

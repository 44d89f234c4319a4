/*
 * Combinators for parser rules that take a ParserContext and return either the advanced context
 * paired with a value, or a ParseError. Or picks between two alternatives and Map transforms a
 * successful value.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Parsing
{
    public static class ParserRule
    {
        /// <summary>
        /// rule2 is listed first but tried second. It runs only when rule1 fails, starting from the
        /// same original context, so rule1's failed attempt consumes nothing and its error is
        /// discarded.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, Result>, ParseError> Or<Result>(
            FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, Result>, ParseError>> rule2,
            FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, Result>, ParseError>> rule1,
            ParserContext context)
        {
            var rule1Result = rule1.Invoke(context);
            var successful = rule1Result.IsOk;
            return successful ? rule1Result : rule2.Invoke(context);
        }

        public static FSharpResult<Tuple<ParserContext, MappedResult>, ParseError> Map<Result, MappedResult>(
            FSharpFunc<Result, MappedResult> mapFn,
            FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, Result>, ParseError>> rule,
            ParserContext context)
        {
            var result = rule.Invoke(context);
            // The error is rewrapped because the result type changes from Result to MappedResult.
            if (result.IsError) return FSharpResult<Tuple<ParserContext, MappedResult>, ParseError>.NewError(result.ErrorValue);
            var resultContext = result.ResultValue.Item1;
            // mapFn runs only on success, and the context returned by the rule is kept unchanged.
            var mappedResult = mapFn.Invoke(result.ResultValue.Item2);
            return FSharpResult<Tuple<ParserContext, MappedResult>, ParseError>.NewOk(new Tuple<ParserContext, MappedResult>(resultContext, mappedResult));
        }
    }
}

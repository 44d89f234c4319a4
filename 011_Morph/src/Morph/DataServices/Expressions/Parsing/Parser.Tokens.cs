using System;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Lexing;

namespace Morph.DataServices.Expressions.Parsing
{
    public static partial class Parser
    {
        /// <summary>
        /// Reads the next token: None at the end of the input, a Lex error when the lexer fails.
        /// The returned context has the lexer moved past the token; the given one is unchanged.
        /// </summary>
        public static FSharpResult<FSharpOption<Tuple<ParserContext, TokenInfo>>, ParseError> nextToken(ParserContext context)
        {
            var lexed = LexerModule.next(context.Lexer);
            if (lexed.IsError)
            {
                return FSharpResult<FSharpOption<Tuple<ParserContext, TokenInfo>>, ParseError>.NewError(ParseError.NewLex(lexed.ErrorValue));
            }
            FSharpOption<Tuple<Lexer, TokenInfo>> step = lexed.ResultValue;
            if (step == null)
            {
                return FSharpResult<FSharpOption<Tuple<ParserContext, TokenInfo>>, ParseError>.NewOk(null);
            }
            var (lexer, tokenInfo) = step.Value;
            return FSharpResult<FSharpOption<Tuple<ParserContext, TokenInfo>>, ParseError>.NewOk(
                FSharpOption<Tuple<ParserContext, TokenInfo>>.Some(Tuple.Create(new ParserContext(context.DeclaredVariables, lexer), tokenInfo)));
        }

        /// <summary>
        /// Consumes the next token when it equals token, and returns None otherwise (also at the end
        /// of the input or on a lexer error), leaving the context as it was.
        /// </summary>
        public static FSharpOption<ParserContext> tryExpectToken(Token token, ParserContext context)
        {
            var next = nextToken(context);
            if (next.IsError || next.ResultValue == null)
            {
                return null;
            }
            var (con, tokenInfo) = next.ResultValue.Value;
            return TokenModule.isOfType(TokenType.NewExactToken(token), tokenInfo.Token) ? FSharpOption<ParserContext>.Some(con) : null;
        }

        /// <summary>
        /// Skips tokens of the type for as long as they come; the context after the last one, or the
        /// given context when none comes.
        /// </summary>
        public static ParserContext expectZeroOrMore(TokenType tokenType, ParserContext context)
        {
            while (true)
            {
                var next = nextToken(context);
                if (next.IsError || next.ResultValue == null)
                {
                    return context;
                }
                var (con, tokenInfo) = next.ResultValue.Value;
                if (!TokenModule.isOfType(tokenType, tokenInfo.Token))
                {
                    return context;
                }
                context = con;
            }
        }

        /// <summary>
        /// Checks that the token read last is of the type, without reading further; the error
        /// names that token at its location.
        /// </summary>
        public static FSharpResult<ParserContext, ParseError> assertCurrent(TokenType tokenType, ParserContext context)
        {
            TokenInfo current = context.Lexer.CurrentToken;
            if (TokenModule.isOfType(tokenType, current.Token))
            {
                return FSharpResult<ParserContext, ParseError>.NewOk(context);
            }
            ParserError err = ParserError.NewUnexpectedTokenType(tokenType, current.Token);
            return FSharpResult<ParserContext, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(err, current.Location)));
        }

        /// <summary>
        /// Succeeds only at the end of the input; a token still there gives ExpectedEOF at its
        /// location.
        /// </summary>
        public static FSharpResult<ParserContext, ParseError> expectEOF(ParserContext context)
        {
            var next = nextToken(context);
            if (next.IsError)
            {
                return FSharpResult<ParserContext, ParseError>.NewError(next.ErrorValue);
            }
            if (next.ResultValue == null)
            {
                return FSharpResult<ParserContext, ParseError>.NewOk(context);
            }
            TokenInfo tokenInfo = next.ResultValue.Value.Item2;
            return FSharpResult<ParserContext, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(ParserError.ExpectedEOF, tokenInfo.Location)));
        }

        /// <summary>
        /// Level 6: NOT followed by its operand, or else an operand of level 7.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError> unaryOperator6(ParserContext context)
        {
            var not = notRule(context);
            return not != null ? not.Value : binOperator7.Invoke(context);
        }

        /// <summary>
        /// A LET or an ASSUME statement; None when neither keyword comes next.
        /// </summary>
        public static FSharpOption<FSharpResult<Tuple<ParserContext, Statement>, ParseError>> statement(ParserContext context) =>
            assign(context) ?? assume(context);
    }
}

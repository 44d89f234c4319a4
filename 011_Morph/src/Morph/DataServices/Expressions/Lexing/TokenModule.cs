using System;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Lexing
{
    /// <summary>
    /// Token tests and the names tokens get in error messages.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class TokenModule
    {
        /// <summary>
        /// Shows a text value as it is written in a formula: in single quotes, with backslashes and
        /// single quotes escaped.
        /// </summary>
        [Serializable]
        internal sealed class StringTransformer : FSharpFunc<string, string>
        {
            internal static readonly StringTransformer Instance = new StringTransformer();

            public override string Invoke(string s) =>
                "'" + (s ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        }

        /// <summary>
        /// Whether token is what tokenType expects: a separator is whitespace or a comment; an
        /// exact token must be equal, payload included.
        /// </summary>
        public static bool isOfType(TokenType tokenType, Token token) =>
            tokenType is TokenType.ExactToken exact
                ? exact.item.Equals(token)
                : token.IsWhitespace || token.IsComment;

        /// <summary>The token as a message names it.</summary>
        public static string displayName(Token token) =>
            token switch
            {
                Token.Number n => n._value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Token.Date d => "#" + d._date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "#",
                Token.Text t => StringTransformer.Instance.Invoke(t._content),
                Token.Field f => "[" + f._fieldName + "]",
                Token.Parameter p => "{" + p._parameterName + "}",
                Token.Function f => f._functionName,
                Token.Variable v => v._variableName,
                Token.Comment => "comment",
                _ => token.Tag switch
                {
                    Token.Tags.Whitespace => "whitespace",
                    Token.Tags.Comma => ",",
                    Token.Tags.LParen => "(",
                    Token.Tags.RParen => ")",
                    Token.Tags.PLUS => "+",
                    Token.Tags.MINUS => "-",
                    Token.Tags.MUL => "*",
                    Token.Tags.DIV => "/",
                    Token.Tags.AMP => "&",
                    Token.Tags.EQ => "=",
                    Token.Tags.NEQ => "<>",
                    Token.Tags.LT => "<",
                    Token.Tags.LTE => "<=",
                    Token.Tags.GT => ">",
                    Token.Tags.GTE => ">=",
                    Token.Tags.AND => "AND",
                    Token.Tags.OR => "OR",
                    Token.Tags.NOT => "NOT",
                    Token.Tags.IF => "IF",
                    Token.Tags.THEN => "THEN",
                    Token.Tags.ELSE => "ELSE",
                    Token.Tags.LET => "LET",
                    Token.Tags.ASSUME => "ASSUME",
                    Token.Tags.OTHERWISE => "OTHERWISE",
                    Token.Tags.FAIL => "FAIL",
                    _ => "token"
                }
            };
    }
}

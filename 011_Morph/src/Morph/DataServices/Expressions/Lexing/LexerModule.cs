using System;
using System.Globalization;
using System.Text;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Lexing
{
    /// <summary>
    /// Cuts formula text into tokens, one per call to next:
    /// whitespace runs; comments (// to the end of the line, /* ... */); numbers (12, 1.5, 2e3);
    /// texts in ' or " with the escapes \\ \' \" \n \r \t \uXXXX; [field]; {parameter};
    /// #date#; names, which are keywords (IF THEN ELSE LET ASSUME OTHERWISE FAIL AND OR NOT, in
    /// any case), functions when "(" follows at once, and variables otherwise; and the operators
    /// ( ) , + - * / &amp; = &lt;&gt; &lt; &lt;= &gt; &gt;=.
    /// Token locations are the indexes of their first and last character.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class LexerModule
    {
        /// <summary>A lexer at the start of text.</summary>
        public static Lexer create(string text) =>
            new Lexer(text ?? string.Empty, -1, new TokenInfo(Token.Whitespace, new FormulaLocation(-1, -1)));

        private static FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>> Ok(Lexer lexer, Token token, int start, int end)
        {
            var info = new TokenInfo(token, new FormulaLocation(start, end));
            return FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>>.NewOk(
                FSharpOption<Tuple<Lexer, TokenInfo>>.Some(Tuple.Create(new Lexer(lexer.input, end, info), info)));
        }

        private static FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>> Error(LexerError error, int start, int end) =>
            FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>>.NewError(
                new FormulaErrorInfo<LexerError>(error, new FormulaLocation(start, end)));

        private static bool IsNameStart(char c) => char.IsLetter(c) || c == '_';

        private static bool IsNamePart(char c) => char.IsLetterOrDigit(c) || c == '_';

        private static Token Keyword(string name) =>
            name.ToUpperInvariant() switch
            {
                "IF" => Token.IF,
                "THEN" => Token.THEN,
                "ELSE" => Token.ELSE,
                "LET" => Token.LET,
                "ASSUME" => Token.ASSUME,
                "OTHERWISE" => Token.OTHERWISE,
                "FAIL" => Token.FAIL,
                "AND" => Token.AND,
                "OR" => Token.OR,
                "NOT" => Token.NOT,
                _ => null
            };

        /// <summary>
        /// The next token and the lexer after it; None at the end of the text.
        /// </summary>
        public static FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>> next(Lexer lexer)
        {
            string s = lexer.input;
            int start = lexer.position + 1;
            if (start >= s.Length)
                return FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>>.NewOk(null);

            char c = s[start];
            char next = start + 1 < s.Length ? s[start + 1] : '\0';
            int i = start;

            if (char.IsWhiteSpace(c))
            {
                while (i + 1 < s.Length && char.IsWhiteSpace(s[i + 1]))
                    i++;
                return Ok(lexer, Token.Whitespace, start, i);
            }

            if (c == '/' && next == '/')
            {
                i = start + 2;
                while (i < s.Length && s[i] != '\r' && s[i] != '\n')
                    i++;
                return Ok(lexer, Token.NewComment(s.Substring(start + 2, i - start - 2)), start, i - 1);
            }

            if (c == '/' && next == '*')
            {
                int close = s.IndexOf("*/", start + 2, StringComparison.Ordinal);
                if (close < 0)
                    return Error(LexerError.InvalidTokenStateOnEndToken, start, s.Length - 1);
                return Ok(lexer, Token.NewComment(s.Substring(start + 2, close - start - 2)), start, close + 1);
            }

            if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
                return Number(lexer, start);

            if (c == '\'' || c == '"')
                return Text(lexer, start);

            if (c == '[' || c == '{' || c == '#')
            {
                char closing = c == '[' ? ']' : c == '{' ? '}' : '#';
                int close = s.IndexOf(closing, start + 1);
                if (close < 0)
                    return Error(LexerError.InvalidTokenStateOnEndToken, start, s.Length - 1);
                string content = s.Substring(start + 1, close - start - 1);
                switch (c)
                {
                    case '[':
                        return Ok(lexer, Token.NewField(content), start, close);
                    case '{':
                        return Ok(lexer, Token.NewParameter(content), start, close);
                    default:
                        if (!DateTime.TryParse(content.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                            return Error(LexerError.InvalidValue, start, close);
                        return Ok(lexer, Token.NewDate(date), start, close);
                }
            }

            if (IsNameStart(c))
            {
                while (i + 1 < s.Length && IsNamePart(s[i + 1]))
                    i++;
                string name = s.Substring(start, i - start + 1);
                Token keyword = Keyword(name);
                if (keyword != null)
                    return Ok(lexer, keyword, start, i);
                if (i + 1 < s.Length && s[i + 1] == '(')
                    return Ok(lexer, Token.NewFunction(name), start, i);
                return Ok(lexer, Token.NewVariable(name), start, i);
            }

            switch (c)
            {
                case '(': return Ok(lexer, Token.LParen, start, start);
                case ')': return Ok(lexer, Token.RParen, start, start);
                case ',': return Ok(lexer, Token.Comma, start, start);
                case '+': return Ok(lexer, Token.PLUS, start, start);
                case '-': return Ok(lexer, Token.MINUS, start, start);
                case '*': return Ok(lexer, Token.MUL, start, start);
                case '/': return Ok(lexer, Token.DIV, start, start);
                case '&': return Ok(lexer, Token.AMP, start, start);
                case '=': return Ok(lexer, Token.EQ, start, start);
                case '<':
                    if (next == '=')
                        return Ok(lexer, Token.LTE, start, start + 1);
                    if (next == '>')
                        return Ok(lexer, Token.NEQ, start, start + 1);
                    return Ok(lexer, Token.LT, start, start);
                case '>':
                    if (next == '=')
                        return Ok(lexer, Token.GTE, start, start + 1);
                    return Ok(lexer, Token.GT, start, start);
                default:
                    return Error(LexerError.UnexpectedChar, start, start);
            }
        }

        /// <summary>Digits, an optional fraction and an optional exponent; a letter right after is an error.</summary>
        private static FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>> Number(Lexer lexer, int start)
        {
            string s = lexer.input;
            int i = start;
            while (i < s.Length && char.IsDigit(s[i]))
                i++;
            if (i < s.Length && s[i] == '.')
            {
                i++;
                while (i < s.Length && char.IsDigit(s[i]))
                    i++;
            }
            if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
            {
                int j = i + 1;
                if (j < s.Length && (s[j] == '+' || s[j] == '-'))
                    j++;
                if (j < s.Length && char.IsDigit(s[j]))
                {
                    i = j;
                    while (i < s.Length && char.IsDigit(s[i]))
                        i++;
                }
            }
            if (i < s.Length && IsNameStart(s[i]))
                return Error(LexerError.InvalidTokenStateOnNextChar, start, i);

            string text = s.Substring(start, i - start);
            if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return Error(LexerError.InvalidValue, start, i - 1);
            return Ok(lexer, Token.NewNumber(value), start, i - 1);
        }

        /// <summary>A text between two quotes of the same kind, with backslash escapes.</summary>
        private static FSharpResult<FSharpOption<Tuple<Lexer, TokenInfo>>, FormulaErrorInfo<LexerError>> Text(Lexer lexer, int start)
        {
            string s = lexer.input;
            char quote = s[start];
            var sb = new StringBuilder();
            int i = start + 1;
            while (true)
            {
                if (i >= s.Length)
                    return Error(LexerError.EndOfInputInString, start, s.Length - 1);
                char c = s[i];
                if (c == quote)
                    return Ok(lexer, Token.NewText(sb.ToString()), start, i);
                if (c == '\r' || c == '\n')
                    return Error(LexerError.UnexpectedNewLineInString, start, i);
                if (c != '\\')
                {
                    sb.Append(c);
                    i++;
                    continue;
                }

                if (i + 1 >= s.Length)
                    return Error(LexerError.EndOfInputInString, start, s.Length - 1);
                char e = s[i + 1];
                switch (e)
                {
                    case '\\': sb.Append('\\'); break;
                    case '\'': sb.Append('\''); break;
                    case '"': sb.Append('"'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        if (i + 5 >= s.Length)
                            return Error(LexerError.InvalidUnicodeCodepoint, i, s.Length - 1);
                        if (!int.TryParse(s.AsSpan(i + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int code))
                            return Error(LexerError.InvalidUnicodeCodepoint, i, i + 5);
                        sb.Append((char)code);
                        i += 4;
                        break;
                    default:
                        return Error(LexerError.InvalidCharInEscapeSequence, i, i + 1);
                }
                i += 2;
            }
        }
    }
}

using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Lexing
{
    /// <summary>
    /// A token of the formula language, shaped as an F# union: literals, names, operators, keywords,
    /// whitespace and comments. Ordering, equality and hashing go by tag first, then by payload
    /// (TokenComparison).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{ToString(),nq}")]
    public class Token : IEquatable<Token>, IStructuralEquatable, IComparable<Token>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Whitespace = 0;
            public const int Comma = 1;
            public const int Number = 2;
            public const int Date = 3;
            public const int Text = 4;
            public const int Field = 5;
            public const int Parameter = 6;
            public const int Function = 7;
            public const int Variable = 8;
            public const int LParen = 9;
            public const int RParen = 10;
            public const int PLUS = 11;
            public const int MINUS = 12;
            public const int MUL = 13;
            public const int DIV = 14;
            public const int AMP = 15;
            public const int EQ = 16;
            public const int NEQ = 17;
            public const int LT = 18;
            public const int LTE = 19;
            public const int GT = 20;
            public const int GTE = 21;
            public const int AND = 22;
            public const int OR = 23;
            public const int NOT = 24;
            public const int IF = 25;
            public const int THEN = 26;
            public const int ELSE = 27;
            public const int LET = 28;
            public const int ASSUME = 29;
            public const int Comment = 30;
            public const int OTHERWISE = 31;
            public const int FAIL = 32;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_Whitespace = new Token(0);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_Comma = new Token(1);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_LParen = new Token(9);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_RParen = new Token(10);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_PLUS = new Token(11);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_MINUS = new Token(12);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_MUL = new Token(13);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_DIV = new Token(14);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_AMP = new Token(15);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_EQ = new Token(16);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_NEQ = new Token(17);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_LT = new Token(18);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_LTE = new Token(19);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_GT = new Token(20);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_GTE = new Token(21);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_AND = new Token(22);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_OR = new Token(23);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_NOT = new Token(24);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_IF = new Token(25);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_THEN = new Token(26);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_ELSE = new Token(27);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_LET = new Token(28);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_ASSUME = new Token(29);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_OTHERWISE = new Token(31);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Token _unique_FAIL = new Token(32);

        internal Token(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Token Whitespace => _unique_Whitespace;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Token Comma => _unique_Comma;

        [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
        public static Token LParen => _unique_LParen;

        [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
        public static Token RParen => _unique_RParen;

        [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
        public static Token PLUS => _unique_PLUS;

        [CompilationMapping(SourceConstructFlags.UnionCase, 12)]
        public static Token MINUS => _unique_MINUS;

        [CompilationMapping(SourceConstructFlags.UnionCase, 13)]
        public static Token MUL => _unique_MUL;

        [CompilationMapping(SourceConstructFlags.UnionCase, 14)]
        public static Token DIV => _unique_DIV;

        [CompilationMapping(SourceConstructFlags.UnionCase, 15)]
        public static Token AMP => _unique_AMP;

        [CompilationMapping(SourceConstructFlags.UnionCase, 16)]
        public static Token EQ => _unique_EQ;

        [CompilationMapping(SourceConstructFlags.UnionCase, 17)]
        public static Token NEQ => _unique_NEQ;

        [CompilationMapping(SourceConstructFlags.UnionCase, 18)]
        public static Token LT => _unique_LT;

        [CompilationMapping(SourceConstructFlags.UnionCase, 19)]
        public static Token LTE => _unique_LTE;

        [CompilationMapping(SourceConstructFlags.UnionCase, 20)]
        public static Token GT => _unique_GT;

        [CompilationMapping(SourceConstructFlags.UnionCase, 21)]
        public static Token GTE => _unique_GTE;

        [CompilationMapping(SourceConstructFlags.UnionCase, 22)]
        public static Token AND => _unique_AND;

        [CompilationMapping(SourceConstructFlags.UnionCase, 23)]
        public static Token OR => _unique_OR;

        [CompilationMapping(SourceConstructFlags.UnionCase, 24)]
        public static Token NOT => _unique_NOT;

        [CompilationMapping(SourceConstructFlags.UnionCase, 25)]
        public static Token IF => _unique_IF;

        [CompilationMapping(SourceConstructFlags.UnionCase, 26)]
        public static Token THEN => _unique_THEN;

        [CompilationMapping(SourceConstructFlags.UnionCase, 27)]
        public static Token ELSE => _unique_ELSE;

        [CompilationMapping(SourceConstructFlags.UnionCase, 28)]
        public static Token LET => _unique_LET;

        [CompilationMapping(SourceConstructFlags.UnionCase, 29)]
        public static Token ASSUME => _unique_ASSUME;

        [CompilationMapping(SourceConstructFlags.UnionCase, 31)]
        public static Token OTHERWISE => _unique_OTHERWISE;

        [CompilationMapping(SourceConstructFlags.UnionCase, 32)]
        public static Token FAIL => _unique_FAIL;

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static Token NewNumber(decimal value) => new Number(value);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static Token NewDate(DateTime date) => new Date(date);

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static Token NewText(string content) => new Text(content);

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static Token NewField(string fieldName) => new Field(fieldName);

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static Token NewParameter(string parameterName) => new Parameter(parameterName);

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        public static Token NewFunction(string functionName) => new Function(functionName);

        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        public static Token NewVariable(string variableName) => new Variable(variableName);

        [CompilationMapping(SourceConstructFlags.UnionCase, 30)]
        public static Token NewComment(string item) => new Comment(item);

        public bool IsWhitespace => _tag == 0;
        public bool IsComma => _tag == 1;
        public bool IsNumber => _tag == 2;
        public bool IsDate => _tag == 3;
        public bool IsText => _tag == 4;
        public bool IsField => _tag == 5;
        public bool IsParameter => _tag == 6;
        public bool IsFunction => _tag == 7;
        public bool IsVariable => _tag == 8;
        public bool IsLParen => _tag == 9;
        public bool IsRParen => _tag == 10;
        public bool IsPLUS => _tag == 11;
        public bool IsMINUS => _tag == 12;
        public bool IsMUL => _tag == 13;
        public bool IsDIV => _tag == 14;
        public bool IsAMP => _tag == 15;
        public bool IsEQ => _tag == 16;
        public bool IsNEQ => _tag == 17;
        public bool IsLT => _tag == 18;
        public bool IsLTE => _tag == 19;
        public bool IsGT => _tag == 20;
        public bool IsGTE => _tag == 21;
        public bool IsAND => _tag == 22;
        public bool IsOR => _tag == 23;
        public bool IsNOT => _tag == 24;
        public bool IsIF => _tag == 25;
        public bool IsTHEN => _tag == 26;
        public bool IsELSE => _tag == 27;
        public bool IsLET => _tag == 28;
        public bool IsASSUME => _tag == 29;
        public bool IsComment => _tag == 30;
        public bool IsOTHERWISE => _tag == 31;
        public bool IsFAIL => _tag == 32;

        [Serializable]
        public class Number : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly decimal _value;

            internal Number(decimal value) : base(2)
            {
                _value = value;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public decimal value => _value;
        }

        [Serializable]
        public class Date : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly DateTime _date;

            internal Date(DateTime date) : base(3)
            {
                _date = date;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public DateTime date => _date;
        }

        [Serializable]
        public class Text : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _content;

            internal Text(string content) : base(4)
            {
                _content = content;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public string content => _content;
        }

        [Serializable]
        public class Field : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _fieldName;

            internal Field(string fieldName) : base(5)
            {
                _fieldName = fieldName;
            }

            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            public string fieldName => _fieldName;
        }

        [Serializable]
        public class Parameter : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _parameterName;

            internal Parameter(string parameterName) : base(6)
            {
                _parameterName = parameterName;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public string parameterName => _parameterName;
        }

        [Serializable]
        public class Function : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _functionName;

            internal Function(string functionName) : base(7)
            {
                _functionName = functionName;
            }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            public string functionName => _functionName;
        }

        [Serializable]
        public class Variable : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _variableName;

            internal Variable(string variableName) : base(8)
            {
                _variableName = variableName;
            }

            [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
            public string variableName => _variableName;
        }

        [Serializable]
        public class Comment : Token
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            internal Comment(string item) : base(30)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 30, 0)]
            public string Item => item;
        }

        public override string ToString() => TokenModule.displayName(this);

        public int CompareTo(Token obj)
        {
            if (obj is null)
                return 1;
            if (_tag != obj._tag)
                return _tag < obj._tag ? -1 : 1;
            return TokenComparison.CompareTokens(this, obj, null);
        }

        public int CompareTo(object obj) => CompareTo((Token)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((Token)obj);

        public int GetHashCode(IEqualityComparer comp) => TokenComparison.HashToken(comp, this, null);

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(Token obj) => obj is not null && _tag == obj._tag && TokenComparison.TokensEqual(this, obj, null);

        public bool Equals(object obj, IEqualityComparer comp) => obj is Token t && Equals(t);

        public sealed override bool Equals(object obj) => obj is Token t && Equals(t);
    }
}

using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Lexing
{
    /// <summary>
    /// Why the lexer stopped. None of the cases carries data; the location travels beside it in
    /// FormulaErrorInfo.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class LexerError : IEquatable<LexerError>, IStructuralEquatable, IComparable<LexerError>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int DataLexerError = 0;
            public const int UnexpectedChar = 1;
            public const int InvalidTokenStateOnEndToken = 2;
            public const int InvalidTokenStateOnNextChar = 3;
            public const int InvalidValue = 4;
            public const int InvalidStringQuote = 5;
            public const int UnexpectedNewLineInString = 6;
            public const int EndOfInputInString = 7;
            public const int InvalidCharInEscapeSequence = 8;
            public const int InvalidUnicodeCodepoint = 9;
        }

        private static readonly LexerError[] Cases =
        {
            new LexerError(0), new LexerError(1), new LexerError(2), new LexerError(3), new LexerError(4),
            new LexerError(5), new LexerError(6), new LexerError(7), new LexerError(8), new LexerError(9)
        };

        private readonly int _tag;

        private LexerError(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        /// <summary>The input could not be read at all.</summary>
        public static LexerError DataLexerError => Cases[Tags.DataLexerError];
        /// <summary>A character that starts no token.</summary>
        public static LexerError UnexpectedChar => Cases[Tags.UnexpectedChar];
        /// <summary>The input ended inside a token that needs a closing character.</summary>
        public static LexerError InvalidTokenStateOnEndToken => Cases[Tags.InvalidTokenStateOnEndToken];
        /// <summary>A character that cannot continue the token begun.</summary>
        public static LexerError InvalidTokenStateOnNextChar => Cases[Tags.InvalidTokenStateOnNextChar];
        /// <summary>A literal whose text gives no value (a number out of range, a date that does not exist).</summary>
        public static LexerError InvalidValue => Cases[Tags.InvalidValue];
        /// <summary>A string closed by another quote than the one that opened it.</summary>
        public static LexerError InvalidStringQuote => Cases[Tags.InvalidStringQuote];
        public static LexerError UnexpectedNewLineInString => Cases[Tags.UnexpectedNewLineInString];
        public static LexerError EndOfInputInString => Cases[Tags.EndOfInputInString];
        public static LexerError InvalidCharInEscapeSequence => Cases[Tags.InvalidCharInEscapeSequence];
        public static LexerError InvalidUnicodeCodepoint => Cases[Tags.InvalidUnicodeCodepoint];

        public bool IsDataLexerError => _tag == Tags.DataLexerError;
        public bool IsUnexpectedChar => _tag == Tags.UnexpectedChar;
        public bool IsInvalidTokenStateOnEndToken => _tag == Tags.InvalidTokenStateOnEndToken;
        public bool IsInvalidTokenStateOnNextChar => _tag == Tags.InvalidTokenStateOnNextChar;
        public bool IsInvalidValue => _tag == Tags.InvalidValue;
        public bool IsInvalidStringQuote => _tag == Tags.InvalidStringQuote;
        public bool IsUnexpectedNewLineInString => _tag == Tags.UnexpectedNewLineInString;
        public bool IsEndOfInputInString => _tag == Tags.EndOfInputInString;
        public bool IsInvalidCharInEscapeSequence => _tag == Tags.InvalidCharInEscapeSequence;
        public bool IsInvalidUnicodeCodepoint => _tag == Tags.InvalidUnicodeCodepoint;

        private static readonly string[] Names =
        {
            "DataLexerError", "UnexpectedChar", "InvalidTokenStateOnEndToken", "InvalidTokenStateOnNextChar", "InvalidValue",
            "InvalidStringQuote", "UnexpectedNewLineInString", "EndOfInputInString", "InvalidCharInEscapeSequence", "InvalidUnicodeCodepoint"
        };

        public override string ToString() => Names[_tag];

        public int CompareTo(LexerError obj) => obj is null ? 1 : _tag.CompareTo(obj._tag);

        public int CompareTo(object obj) => CompareTo((LexerError)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((LexerError)obj);

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(LexerError obj) => obj is not null && obj._tag == _tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is LexerError e && Equals(e);

        public override bool Equals(object obj) => obj is LexerError e && Equals(e);
    }
}

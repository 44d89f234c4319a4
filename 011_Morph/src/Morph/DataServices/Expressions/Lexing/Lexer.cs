using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Lexing
{
    /// <summary>
    /// The lexer's state, immutable like the F# record it stands for: the formula text, the index
    /// of the last character read (-1 before the first token) and the last token read. Each step of
    /// LexerModule.next gives a new state, so a parser can go back by keeping an older one.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Lexer : IEquatable<Lexer>, IStructuralEquatable, IComparable<Lexer>, IComparable, IStructuralComparable
    {
        internal readonly string input;
        internal readonly int position;
        internal readonly TokenInfo currentToken;

        public Lexer(string input, int position, TokenInfo currentToken)
        {
            this.input = input;
            this.position = position;
            this.currentToken = currentToken;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Input => input;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int Position => position;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public TokenInfo CurrentToken => currentToken;

        public override string ToString() => $"Lexer at {position}: {currentToken}";

        public int CompareTo(Lexer obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((Lexer)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (Lexer)obj;
            if (other is null)
                return 1;
            int c = string.CompareOrdinal(input, other.input);
            if (c != 0)
                return c;
            c = position.CompareTo(other.position);
            return c != 0 ? c : currentToken.CompareTo(other.currentToken, comp);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (currentToken.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (position + ((num << 6) + (num >> 2)));
            return -1640531527 + ((input?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) => obj is Lexer l && Equals(l);

        public bool Equals(Lexer obj) =>
            obj is not null && string.Equals(input, obj.input) && position == obj.position && currentToken.Equals(obj.currentToken);

        public override bool Equals(object obj) => obj is Lexer l && Equals(l);
    }
}

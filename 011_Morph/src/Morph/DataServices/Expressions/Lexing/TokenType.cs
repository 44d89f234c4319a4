using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Lexing
{
    /// <summary>
    /// What a parser rule expects next: any separator (whitespace or comment), or one exact token.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class TokenType : IEquatable<TokenType>, IStructuralEquatable, IComparable<TokenType>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Separator = 0;
            public const int ExactToken = 1;
        }

        internal static readonly TokenType _unique_Separator = new _Separator();

        internal TokenType() { }

        public abstract int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TokenType Separator => _unique_Separator;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TokenType NewExactToken(Token item) => new ExactToken(item);

        public bool IsSeparator => Tag == Tags.Separator;

        public bool IsExactToken => Tag == Tags.ExactToken;

        [Serializable]
        public sealed class _Separator : TokenType
        {
            internal _Separator() { }

            public override int Tag => Tags.Separator;
        }

        [Serializable]
        public sealed class ExactToken : TokenType
        {
            internal readonly Token item;

            internal ExactToken(Token item)
            {
                this.item = item;
            }

            public override int Tag => Tags.ExactToken;

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Token Item => item;
        }

        public override string ToString() => this is ExactToken e ? "ExactToken " + e.item : "Separator";

        public int CompareTo(TokenType obj)
        {
            if (obj is null)
                return 1;
            if (Tag != obj.Tag)
                return Tag - obj.Tag;
            return this is ExactToken e ? e.item.CompareTo(((ExactToken)obj).item) : 0;
        }

        public int CompareTo(object obj) => CompareTo((TokenType)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((TokenType)obj);

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this is ExactToken e)
            {
                int num = 1;
                return -1640531527 + (e.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            }
            return Tag;
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(TokenType obj) => obj is not null && CompareTo(obj) == 0;

        public bool Equals(object obj, IEqualityComparer comp) => obj is TokenType t && Equals(t);

        public sealed override bool Equals(object obj) => obj is TokenType t && Equals(t);
    }
}

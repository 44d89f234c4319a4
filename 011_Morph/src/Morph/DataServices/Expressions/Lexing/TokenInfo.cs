using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Lexing
{
    /// <summary>
    /// A token and the characters it covers in the formula text (first and last index, inclusive).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TokenInfo : IEquatable<TokenInfo>, IStructuralEquatable, IComparable<TokenInfo>, IComparable, IStructuralComparable
    {
        internal readonly Token token;
        internal readonly FormulaLocation location;

        public TokenInfo(Token token, FormulaLocation location)
        {
            this.token = token;
            this.location = location;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Token Token => token;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FormulaLocation Location => location;

        public override string ToString() => $"{token} {location.startPosition}-{location.endPosition}";

        public int CompareTo(TokenInfo obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((TokenInfo)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (TokenInfo)obj;
            if (other is null)
                return 1;
            int c = token.CompareTo(other.token, comp);
            return c != 0 ? c : location.CompareTo(other.location, comp);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (location.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return -1640531527 + (token.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) => obj is TokenInfo t && Equals(t);

        public bool Equals(TokenInfo obj) => obj is not null && token.Equals(obj.token) && location.Equals(obj.location);

        public override bool Equals(object obj) => obj is TokenInfo t && Equals(t);
    }
}

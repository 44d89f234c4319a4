using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// One value of a column: an F# union of Error (tag 0), Nothing (tag 1), Boolean (tag 2),
    /// Text (tag 3) and Number (tag 4). Equality and ordering are structural: cells order by tag
    /// first, so every Error sorts before Nothing and every Text before any Number; two cells of the
    /// same case order by their item (text ordinally, false before true).
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Content}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial class Cell : IEquatable<Cell>, IStructuralEquatable, IComparable<Cell>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Error = 0;
            public const int Nothing = 1;
            public const int Boolean = 2;
            public const int Text = 3;
            public const int Number = 4;
            /// <summary>The Nothing case, under the name the type filter uses.</summary>
            public const int Empty = 1;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Cell _unique_Nothing = new Cell(Tags.Nothing);

        internal Cell(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public bool IsError => _tag == Tags.Error;
        public bool IsNothing => _tag == Tags.Nothing;
        public bool IsBoolean => _tag == Tags.Boolean;
        public bool IsText => _tag == Tags.Text;
        public bool IsNumber => _tag == Tags.Number;

        /// <summary>True for Nothing only; an empty text is a Text cell.</summary>
        public bool IsEmpty => _tag == Tags.Nothing;

        /// <summary>True for Nothing and for an empty text.</summary>
        public bool IsBlank => _tag == Tags.Nothing || (this is Text t && t.Item.Length == 0);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Cell Nothing => _unique_Nothing;

        /// <summary>The Nothing cell.</summary>
        public static Cell Empty => _unique_Nothing;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Cell NewError(string item) => new Error(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static Cell NewBoolean(bool item) => new Boolean(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static Cell NewText(string item) => new Text(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static Cell NewNumber(decimal item) => new Number(item);

        /// <summary>
        /// The value as text: the message of an Error, "" for Nothing, "True"/"False", the text
        /// itself, and a number written with the invariant culture ("1.5").
        /// </summary>
        public string Content
        {
            get
            {
                switch (_tag)
                {
                    case Tags.Error: return ((Error)this).Item;
                    case Tags.Boolean: return ((Boolean)this).Item ? bool.TrueString : bool.FalseString;
                    case Tags.Text: return ((Text)this).Item;
                    case Tags.Number: return ((Number)this).Item.ToString(CultureInfo.InvariantCulture);
                    default: return string.Empty;
                }
            }
        }

        /// <summary>Content in lower case (invariant culture), for case-insensitive searches.</summary>
        public string ContentLowerCase => Content.ToLowerInvariant();

        /// <summary>A Text cell, or Nothing for a null string.</summary>
        public static Cell ToText(string value) => value == null ? Nothing : NewText(value);

        /// <summary>
        /// Reads a literal: null or empty gives Nothing, a number written with the given decimal
        /// separator (and the culture's sign symbols, no thousands separators) gives Number, and
        /// anything else gives Text with the value unchanged.
        /// </summary>
        public static Cell ParseNew(string value, CultureInfo culture, char decimalSeparator)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Nothing;
            }
            var format = (NumberFormatInfo)(culture ?? CultureInfo.InvariantCulture).NumberFormat.Clone();
            format.NumberDecimalSeparator = decimalSeparator.ToString();
            const NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;
            if (decimal.TryParse(value, styles, format, out var number))
            {
                return NewNumber(number);
            }
            return NewText(value);
        }

        /// <summary>
        /// The cell a typed-in value stands for, read as ParseNew reads it with the invariant
        /// culture and '.': "12.5" gives a Number, "abc" a Text, "" Nothing.
        /// </summary>
        public static Cell New(string value) => ParseNew(value, CultureInfo.InvariantCulture, '.');

        /// <summary>
        /// False for Nothing and for a Text that is empty or white space; true for every other cell.
        /// </summary>
        public static bool IsSignificant(Cell cell)
        {
            switch (cell.Tag)
            {
                case Tags.Nothing: return false;
                case Tags.Text: return !string.IsNullOrWhiteSpace(((Text)cell).Item);
                default: return true;
            }
        }

        public override string ToString() => Content;

        public sealed override bool Equals(object obj) => Equals(obj as Cell);

        public bool Equals(Cell obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is null || obj._tag != _tag) return false;
            switch (_tag)
            {
                case Tags.Error: return string.Equals(((Error)this).Item, ((Error)obj).Item);
                case Tags.Boolean: return ((Boolean)this).Item == ((Boolean)obj).Item;
                case Tags.Text: return string.Equals(((Text)this).Item, ((Text)obj).Item);
                case Tags.Number: return ((Number)this).Item == ((Number)obj).Item;
                default: return true;
            }
        }

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Cell);

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int itemHash;
            switch (_tag)
            {
                case Tags.Error: itemHash = ((Error)this).Item?.GetHashCode() ?? 0; break;
                case Tags.Boolean: itemHash = ((Boolean)this).Item ? 1 : 0; break;
                case Tags.Text: itemHash = ((Text)this).Item?.GetHashCode() ?? 0; break;
                case Tags.Number: itemHash = ((Number)this).Item.GetHashCode(); break;
                default: return _tag;
            }
            return -1640531527 + (itemHash + ((_tag << 6) + (_tag >> 2)));
        }

        public int CompareTo(Cell obj)
        {
            if (obj is null) return 1;
            if (_tag != obj._tag) return _tag < obj._tag ? -1 : 1;
            switch (_tag)
            {
                case Tags.Error: return Sign(string.CompareOrdinal(((Error)this).Item, ((Error)obj).Item));
                case Tags.Boolean: return ((Boolean)this).Item.CompareTo(((Boolean)obj).Item);
                case Tags.Text: return Sign(string.CompareOrdinal(((Text)this).Item, ((Text)obj).Item));
                case Tags.Number: return decimal.Compare(((Number)this).Item, ((Number)obj).Item);
                default: return 0;
            }
        }

        public int CompareTo(object obj) => CompareTo((Cell)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((Cell)obj);

        private static int Sign(int c) => c < 0 ? -1 : c > 0 ? 1 : 0;

        [Serializable]
        [DebuggerDisplay("{Item}")]
        public sealed class Error : Cell
        {
            internal readonly string item;
            internal Error(string item) : base(Tags.Error) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string Item => item;
        }

        [Serializable]
        [DebuggerDisplay("{Item}")]
        public sealed class Boolean : Cell
        {
            internal readonly bool item;
            internal Boolean(bool item) : base(Tags.Boolean) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public bool Item => item;
        }

        [Serializable]
        [DebuggerDisplay("{Item}")]
        public sealed class Text : Cell
        {
            internal readonly string item;
            internal Text(string item) : base(Tags.Text) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public string Item => item;
        }

        [Serializable]
        [DebuggerDisplay("{Item}")]
        public sealed class Number : Cell
        {
            internal readonly decimal item;
            internal Number(decimal item) : base(Tags.Number) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public decimal Item => item;
        }
    }

    /// <summary>
    /// Structural equality of cells, as Cell.Equals gives it. The shared Instance is set once by
    /// CellComparerSetup.
    /// </summary>
    [Serializable]
    public sealed class CellEqualityComparer : IEqualityComparer<Cell>
    {
        public static CellEqualityComparer Instance;

        public static int InitFlag;

        static CellEqualityComparer()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(CellComparerSetup).TypeHandle);
        }

        public bool Equals(Cell x, Cell y) => x is null ? y is null : x.Equals(y);

        public int GetHashCode(Cell obj) => obj is null ? 0 : obj.GetHashCode();
    }
}

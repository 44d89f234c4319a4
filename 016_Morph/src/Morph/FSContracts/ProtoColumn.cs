using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Builds a column one row at a time. Each distinct cell gets a vocabulary index in the order
    /// it first appears (from 1 on; index 0 stands for Nothing) and each row records its index, so
    /// ToColumn gives a compressed column whose vocabulary is exact.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ProtoColumn : ProtoColumnBase, IProtoColumn
    {
        internal readonly string name;
        internal readonly MetaColumn metaColumn;
        internal readonly Dictionary<Cell, int> dictCell;
        internal int currentVocabularyIndex;
        internal List<int> rows;
        internal bool hasNothing;

        public ProtoColumn(string name, MetaColumn metaColumn, FSharpOption<int> capacity)
        {
            this.name = name;
            this.metaColumn = metaColumn;
            dictCell = new Dictionary<Cell, int>(CellEqualityComparer.Instance);
            currentVocabularyIndex = 1;
            rows = capacity != null && capacity.Value > 0 ? new List<int>(capacity.Value) : new List<int>();
        }

        public ProtoColumn(string name, MetaColumn metaColumn)
            : this(name, metaColumn, FSharpOption<int>.None)
        {
        }

        public ProtoColumn(string name)
            : this(name, new MetaColumn(name), FSharpOption<int>.None)
        {
        }

        /// <summary>
        /// A column without a name, for builders that keep the names beside the columns (keyed by them).
        /// </summary>
        public ProtoColumn()
            : this(string.Empty)
        {
        }

        public string Name => name;

        public MetaColumn MetaColumn => metaColumn;

        /// <summary>Rows added so far.</summary>
        public int Length => rows.Count;

        public void Add(Cell cell)
        {
            if (cell.IsNothing)
            {
                AddNothing();
                return;
            }
            if (!dictCell.TryGetValue(cell, out int index))
            {
                index = currentVocabularyIndex;
                dictCell.Add(cell, index);
                currentVocabularyIndex++;
            }
            rows.Add(index);
        }

        public void Add(decimal value) => Add(Cell.NewNumber(value));

        public void Add(long value) => Add(Cell.NewNumber(value));

        public void Add(bool value) => Add(Cell.NewBoolean(value));

        /// <summary>A Text cell; null adds Nothing.</summary>
        public void Add(string value) => Add(Cell.ToText(value));

        public void AddError(string message) => Add(Cell.NewError(message));

        public void AddNothing()
        {
            hasNothing = true;
            rows.Add(0);
        }

        /// <summary>Adds the cell Cell.ParseNew reads from value.</summary>
        public void AddParse(string value, CultureInfo culture, char decimalSeparator) => Add(Cell.ParseNew(value, culture, decimalSeparator));

        /// <summary>
        /// Adds a value read from a driver: null and DBNull give Nothing, a string gives Text (an
        /// empty one Nothing when convertEmptyStringToNothing), bool gives Boolean, any number
        /// gives Number (a double or float that is not finite, or beyond decimal, gives Error),
        /// DateTime and DateTimeOffset give their OLE automation date, TimeSpan its days, a Cell
        /// itself, and anything else the text of ToString (invariant culture).
        /// </summary>
        public void AddObject(object value) => AddObject(value, false, false);

        public void AddObject(object value, bool convertEmptyStringToNothing) => AddObject(value, convertEmptyStringToNothing, false);

        /// <summary>
        /// As above; with addOutOfRangeAsText a double or float that no decimal can hold is added
        /// as its text instead of an Error.
        /// </summary>
        public void AddObject(object value, bool convertEmptyStringToNothing, bool addOutOfRangeAsText)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    AddNothing();
                    break;
                case Cell cell:
                    Add(cell);
                    break;
                case string s:
                    if (convertEmptyStringToNothing && s.Length == 0) AddNothing(); else Add(Cell.NewText(s));
                    break;
                case bool b:
                    Add(b);
                    break;
                case decimal m:
                    Add(m);
                    break;
                case double d:
                    AddFloating(d, addOutOfRangeAsText);
                    break;
                case float f:
                    AddFloating(f, addOutOfRangeAsText);
                    break;
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                    Add(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    break;
                case ulong u:
                    Add(u);
                    break;
                case DateTime dt:
                    Add((decimal)dt.ToOADate());
                    break;
                case DateTimeOffset dto:
                    Add((decimal)dto.DateTime.ToOADate());
                    break;
                case TimeSpan ts:
                    Add((decimal)ts.TotalDays);
                    break;
                case IFormattable formattable:
                    Add(Cell.NewText(formattable.ToString(null, CultureInfo.InvariantCulture)));
                    break;
                default:
                    Add(Cell.NewText(value.ToString()));
                    break;
            }
        }

        private void AddFloating(double value, bool addOutOfRangeAsText)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) > (double)decimal.MaxValue)
            {
                if (addOutOfRangeAsText)
                    Add(Cell.NewText(value.ToString(CultureInfo.InvariantCulture)));
                else
                    AddError(value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                Add((decimal)value);
            }
        }

        /// <summary>A Text cell of the characters (an empty span gives an empty Text).</summary>
        public void Add(ReadOnlySpan<char> value) => Add(Cell.NewText(value.ToString()));

        /// <summary>Adds the last row's value count times more (Nothing when no row was added yet).</summary>
        public void RepeatLastValue(int count)
        {
            if (rows.Count == 0)
            {
                Offset(count);
                return;
            }
            int last = rows[rows.Count - 1];
            for (int i = 0; i < count; i++)
            {
                rows.Add(last);
            }
        }

        /// <summary>
        /// A hint from a builder that about this many more text values are coming: room is made for
        /// them in the rows and in the vocabulary.
        /// </summary>
        public void SetExpectedStringCapacity(int count)
        {
            if (count <= 0) return;
            rows.EnsureCapacity(rows.Count + count);
            dictCell.EnsureCapacity(dictCell.Count + count);
        }

        /// <summary>
        /// A hint from a builder that about this many more numbers are coming: room is made for
        /// them in the rows.
        /// </summary>
        public void SetExpectedNumberCapacity(int count)
        {
            if (count <= 0) return;
            rows.EnsureCapacity(rows.Count + count);
        }

        /// <summary>Adds count rows of Nothing, to line the column up with longer ones.</summary>
        public void Offset(int count)
        {
            for (int i = 0; i < count; i++)
            {
                AddNothing();
            }
        }

        /// <summary>
        /// The rows added so far as a compressed column: vocabulary entry 0 is Nothing, the others
        /// the distinct cells in order of first appearance; the vector is packed at the fewest bits
        /// that hold the largest index (at least 1).
        /// </summary>
        public ColumnBase ToColumn()
        {
            var vocabulary = new Cell[currentVocabularyIndex];
            vocabulary[0] = Cell.Nothing;
            foreach (var pair in dictCell)
            {
                vocabulary[pair.Value] = pair.Key;
            }
            var rowIndexes = rows;
            CompressedBitArray vector = CompressedBitArray.Pack(rowIndexes.Count, CompressedBitArray.BitWidthFor(currentVocabularyIndex - 1), i => rowIndexes[i]);
            return new CompressedColumn(vocabulary, vector, hasNothing, true);
        }

        /// <summary>The rows added so far as a field of this name and MetaColumn.</summary>
        public override Field ToField() => new Field(name, ToColumn(), metaColumn);
    }
}

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class FillHelpers
{
	/// <summary>
	/// Per-row step for grouped fill. It is called with the row's position in its group and its row
	/// number, and writes the filled code into the shared Codes array.
	/// </summary>
	[Serializable]
	internal sealed class AddIndexedCell : OptimizedClosures.FSharpFunc<int, int, Unit>
	{
		public int[] Codes;

		public CompressedBitArray Bits;

		public CompressedColumn Column;

		public FSharpRef<bool> VocabularyExact;

		public FSharpRef<bool> SawEmpty;

		public FSharpRef<int> LastIndex;

		public CancellationToken Token;

		[DebuggerNonUserCode]
		internal AddIndexedCell(CancellationToken token, CompressedColumn column, CompressedBitArray bits, int[] codes, FSharpRef<bool> sawEmpty, FSharpRef<bool> vocabularyExact, FSharpRef<int> lastIndex)
		{
			Token = token;
			Column = column;
			Bits = bits;
			Codes = codes;
			SawEmpty = sawEmpty;
			VocabularyExact = vocabularyExact;
			LastIndex = lastIndex;
		}

		public override Unit Invoke(int positionInGroup, int rowNumber)
		{
			Token.ThrowIfCancellationRequested();
			int code;
			// The first row of a group keeps its own code even when empty, so a fill never crosses
			// a group boundary. Each group gets a fresh LastIndex in RecompressGroups, which keeps
			// that true.
			if (positionInGroup == 0)
			{
				ulong index = (ulong)rowNumber;
				if (index >= Bits.CountUL)
				{
					throw new IndexOutOfRangeException();
				}
				// Codes are packed at BitWidth bits each across 64-bit words. For example, with
				// width 5, row 13 starts at bit 65, which is word 1, shift 1.
				ulong bitOffset = index * Bits.BitWidthUL;
				int shift = (int)(bitOffset & 0x3F);
				int word = (int)(bitOffset >> 6);
				ulong[] words = Bits.Array;
				ulong mask = Bits.Mask;
				int bitWidth = Bits.BitWidth;
				int available = 64 - shift;
				ulong value;
				// A code that straddles two words takes its low bits from the top of this word and
				// the rest from the bottom of the next. With width 5 and shift 62, two bits come
				// from this word and three from the next.
				if (bitWidth > available)
				{
					ulong low = words[word] >> shift;
					ulong high = words[word + 1] & ((1uL << (bitWidth - available)) - 1);
					value = low | (high << available);
				}
				else
				{
					value = (words[word] >> shift) & mask;
				}
				code = (int)value;
			}
			else
			{
				ulong index = (ulong)rowNumber;
				if (index >= Bits.CountUL)
				{
					throw new IndexOutOfRangeException();
				}
				ulong bitOffset = index * Bits.BitWidthUL;
				int shift = (int)(bitOffset & 0x3F);
				int word = (int)(bitOffset >> 6);
				ulong[] words = Bits.Array;
				ulong mask = Bits.Mask;
				int bitWidth = Bits.BitWidth;
				int available = 64 - shift;
				ulong value;
				if (bitWidth > available)
				{
					ulong low = words[word] >> shift;
					ulong high = words[word + 1] & ((1uL << (bitWidth - available)) - 1);
					value = low | (high << available);
				}
				else
				{
					value = (words[word] >> shift) & mask;
				}
				// Code 0 is treated as empty here and never looked up in the vocabulary, so a cell
				// is filled when it is code 0 or an empty string and the value kept so far is
				// non-empty.
				int current = (int)value;
				// LastIndex holds the row number last written in this group, not a position,
				// because group rows need not be contiguous. Codes at that row were already set on
				// an earlier call, so the filled value carries down through runs of blanks.
				int previous = Codes[LastIndex.contents];
				bool previousEmpty;
				if (previous == 0)
				{
					previousEmpty = true;
				}
				else
				{
					Cell previousCell = Column.Vocabulary[previous];
					previousEmpty = previousCell.Tag == Cell.Tags.Text && ((Cell.Text)previousCell).Item.Length == 0;
				}
				if (current == 0 && !previousEmpty)
				{
					code = previous;
				}
				else
				{
					Cell currentCell = Column.Vocabulary[current];
					bool currentEmpty = currentCell.Tag == Cell.Tags.Text && ((Cell.Text)currentCell).Item.Length == 0;
					// Replacing an empty-text code with another code leaves that empty-text entry
					// possibly unreferenced, so the vocabulary is no longer marked exact.
					if (currentEmpty && !previousEmpty)
					{
						VocabularyExact.contents = false;
						code = previous;
					}
					else
					{
						code = current;
					}
				}
			}
			// Codes is written in place by row number, so rows that belong to no group keep 0 in
			// the result.
			Codes[rowNumber] = code;
			FSharpRef<bool> sawEmpty = SawEmpty;
			// SawEmpty records whether any output code is 0 after filling. A leading 0 in a group,
			// or a run of zeros with no earlier value, stays 0.
			sawEmpty.contents = SawEmpty.contents || code == 0;
			LastIndex.contents = rowNumber;
			return null;
		}
	}

	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
	internal abstract partial class GroupingMode : IEquatable<GroupingMode>, IStructuralEquatable
	{
		[Serializable]
		[SpecialName]
		[DebuggerTypeProxy(typeof(GroupedFactory))]
		internal sealed class Grouped : GroupingMode
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly Field[] GroupFields;

			[DebuggerNonUserCode]
			internal Grouped(Field[] groupFields)
			{
				GroupFields = groupFields;
			}
		}

		[Serializable]
		[SpecialName]
		[DebuggerTypeProxy(typeof(UngroupedFactory))]
		internal sealed class Ungrouped : GroupingMode
		{
			[DebuggerNonUserCode]
			internal Ungrouped()
			{
			}
		}

		[SpecialName]
		internal sealed class UngroupedFactory
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Ungrouped UngroupedCase;

			[DebuggerNonUserCode]
			public UngroupedFactory(Ungrouped ungroupedCase)
			{
				UngroupedCase = ungroupedCase;
			}
		}

		[SpecialName]
		internal sealed class GroupedFactory
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Grouped GroupedCase;

			[DebuggerNonUserCode]
			public GroupedFactory(Grouped groupedCase)
			{
				GroupedCase = groupedCase;
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly GroupingMode UngroupedInstance = new Ungrouped();

		[DebuggerNonUserCode]
		internal GroupingMode()
		{
		}

		[SpecialName]
		[DebuggerNonUserCode]
		internal object __DebugDisplay()
		{
			return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<GroupingMode, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<GroupingMode, string>, Unit, string, string, GroupingMode>(StringLookup.LookupString(-1667707898))).Invoke(this);
		}

		public int GetHashCode(IEqualityComparer iEqualityComparer)
		{
			// Always true for an instance call. It mirrors the null handling in Equals.
			if (this != null)
			{
				int num = 0;
				if (this is Grouped)
				{
					Grouped grouped = (Grouped)this;
					num = 1;
					// Mixes the key fields' hash with the case tag, so two Grouped values with the
					// same fields hash alike.
					num = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(iEqualityComparer, grouped.GroupFields) + ((num << 6) + (num >> 2)) - 1640531527;
					return num;
				}
				GroupingMode mode = this;
				int num2;
				if (mode is Grouped)
				{
					num2 = 1;
				}
				else
				{
					num2 = 0;
				}
				return num2;
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		public bool Equals(object obj, IEqualityComparer iEqualityComparer)
		{
			if (!(obj is GroupingMode other))
			{
				return false;
			}
			return StructuralEquals(other, iEqualityComparer);
		}

		public bool Equals(GroupingMode that)
		{
			if (this != null)
			{
				if (that != null)
				{
					int num;
					GroupingMode mode = this;
					int num2;
					if (mode is Grouped)
					{
						num2 = 1;
					}
					else
					{
						num2 = 0;
					}
					num = num2;
					int num3;
					GroupingMode mode2 = that;
					int num4;
					if (mode2 is Grouped)
					{
						num4 = 1;
					}
					else
					{
						num4 = 0;
					}
					num3 = num4;
					if (num == num3)
					{
						if (this is Grouped)
						{
							Grouped grouped = (Grouped)this;
							Grouped otherGrouped = (Grouped)that;
							return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(grouped.GroupFields, otherGrouped.GroupFields);
						}
						return true;
					}
					return false;
				}
				return false;
			}
			if (that != null)
			{
				return false;
			}
			return true;
		}

		public sealed override bool Equals(object obj)
		{
			if (!(obj is GroupingMode other))
			{
				return false;
			}
			return Equals(other);
		}
	}

	/// <summary>
	/// Per-row step for ungrouped fill. Rows must arrive in order from 0, because the previous
	/// value is read back from the compressor at rowNumber - 1.
	/// </summary>
	[Serializable]
	internal sealed class AddCompressedIndex : FSharpFunc<int, Unit>
	{
		public FSharpRef<bool> SawEmpty;

		public IntCompressor Compressor;

		public CompressedBitArray Bits;

		public CompressedColumn Column;

		public FSharpRef<bool> VocabularyExact;

		public CancellationToken Token;

		[DebuggerNonUserCode]
		internal AddCompressedIndex(CancellationToken token, CompressedColumn column, CompressedBitArray bits, IntCompressor compressor, FSharpRef<bool> sawEmpty, FSharpRef<bool> vocabularyExact)
		{
			Token = token;
			Column = column;
			Bits = bits;
			Compressor = compressor;
			SawEmpty = sawEmpty;
			VocabularyExact = vocabularyExact;
		}

		public override Unit Invoke(int rowNumber)
		{
			Token.ThrowIfCancellationRequested();
			int code;
			// Row 0 has no predecessor and is copied unchanged, even when it is empty.
			if (rowNumber == 0)
			{
				ulong index = 0uL;
				if (index >= Bits.CountUL)
				{
					throw new IndexOutOfRangeException();
				}
				ulong bitOffset = index * Bits.BitWidthUL;
				int shift = (int)(bitOffset & 0x3F);
				int word = (int)(bitOffset >> 6);
				ulong[] words = Bits.Array;
				ulong mask = Bits.Mask;
				int bitWidth = Bits.BitWidth;
				int available = 64 - shift;
				ulong value;
				if (bitWidth > available)
				{
					ulong low = words[word] >> shift;
					ulong high = words[word + 1] & ((1uL << (bitWidth - available)) - 1);
					value = low | (high << available);
				}
				else
				{
					value = (words[word] >> shift) & mask;
				}
				code = (int)value;
			}
			else
			{
				ulong index = (ulong)rowNumber;
				if (index >= Bits.CountUL)
				{
					throw new IndexOutOfRangeException();
				}
				ulong bitOffset = index * Bits.BitWidthUL;
				int shift = (int)(bitOffset & 0x3F);
				int word = (int)(bitOffset >> 6);
				ulong[] words = Bits.Array;
				ulong mask = Bits.Mask;
				int bitWidth = Bits.BitWidth;
				int available = 64 - shift;
				ulong value;
				if (bitWidth > available)
				{
					ulong low = words[word] >> shift;
					ulong high = words[word + 1] & ((1uL << (bitWidth - available)) - 1);
					value = low | (high << available);
				}
				else
				{
					value = (words[word] >> shift) & mask;
				}
				int current = (int)value;
				// Reads the already filled code of the previous row, not its original code. This
				// is what lets a value fill a whole run of blanks.
				int previous = Compressor[rowNumber - 1];
				bool previousEmpty;
				if (previous == 0)
				{
					previousEmpty = true;
				}
				else
				{
					Cell previousCell = Column.Vocabulary[previous];
					previousEmpty = previousCell.Tag == Cell.Tags.Text && ((Cell.Text)previousCell).Item.Length == 0;
				}
				if (current == 0 && !previousEmpty)
				{
					code = previous;
				}
				else
				{
					Cell currentCell = Column.Vocabulary[current];
					bool currentEmpty = currentCell.Tag == Cell.Tags.Text && ((Cell.Text)currentCell).Item.Length == 0;
					if (currentEmpty && !previousEmpty)
					{
						VocabularyExact.contents = false;
						code = previous;
					}
					else
					{
						code = current;
					}
				}
			}
			FSharpRef<bool> sawEmpty = SawEmpty;
			sawEmpty.contents = SawEmpty.contents || code == 0;
			// Add must be called exactly once per row in order, or the read at rowNumber - 1 on
			// the next call returns the wrong row.
			Compressor.Add(code);
			return null;
		}
	}

	[Serializable]
	internal sealed class IdentityIndex : FSharpFunc<int, int>
	{
		internal static readonly IdentityIndex Identity = new IdentityIndex();

		[DebuggerNonUserCode]
		internal IdentityIndex()
		{
		}

		public override int Invoke(int x)
		{
			return x;
		}
	}

	[CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
	[Serializable]
	internal sealed partial class GroupingPlan : IEquatable<GroupingPlan>, IStructuralEquatable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal GroupingMode Mode;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Field[] Fields;

		internal GroupingPlan(GroupingMode mode, Field[] fields)
		{
			Mode = mode;
			Fields = fields;
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<GroupingPlan, string>, Unit, string, string, GroupingPlan>(StringLookup.LookupString(-1667707898))).Invoke(this);
		}

		public int GetHashCode(IEqualityComparer iEqualityComparer)
		{
			if (this != null)
			{
				int num = 0;
				num = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(iEqualityComparer, Fields) + ((num << 6) + (num >> 2)) - 1640531527;
				// Fields are hashed first and then Mode, so equal plans always give equal hashes.
				num = Mode.GetHashCode(iEqualityComparer) + ((num << 6) + (num >> 2)) - 1640531527;
				return num;
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		public bool Equals(object obj, IEqualityComparer iEqualityComparer)
		{
			if (!(obj is GroupingPlan other))
			{
				return false;
			}
			return StructuralEquals(other, iEqualityComparer);
		}

		public bool Equals(GroupingPlan that)
		{
			if (this != null)
			{
				if (that != null)
				{
					if (Mode.Equals(that.Mode))
					{
						return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Fields, that.Fields);
					}
					return false;
				}
				return false;
			}
			if (that != null)
			{
				return false;
			}
			return true;
		}

		public sealed override bool Equals(object obj)
		{
			if (!(obj is GroupingPlan other))
			{
				return false;
			}
			return Equals(other);
		}
	}

	/// <summary>
	/// The columns to fill and the key columns are both resolved against the first input's fields.
	/// Both use TrySelectFields.
	/// </summary>
	internal static GroupingPlan BuildGroupingPlan(Morph.CSContracts.Actions.FillGapsAction action)
	{
		Field[] fields = action.FirstInput.Dataset.Fields;
		StringCollection columnNames = action.ColumnNames;
		Field[] array = DatasetModule.TrySelectFields(columnNames, fields);
		GroupingMode mode;
		if (action.GroupByColumns)
		{
			columnNames = action.GroupColumnNames;
			mode = new GroupingMode.Grouped(DatasetModule.TrySelectFields(columnNames, fields));
		}
		else
		{
			mode = GroupingMode.UngroupedInstance;
		}
		return new GroupingPlan(mode, array);
	}

	internal static bool IsZero(int rowNumber)
	{
		return rowNumber == 0;
	}

	internal static bool IsEmptyTextAt(Cell[] vocabulary, int code)
	{
		Cell cell = vocabulary[code];
		if (cell.Tag == Cell.Tags.Text)
		{
			Cell.Text text = (Cell.Text)cell;
			if (text.Item.Length == 0)
			{
				return true;
			}
		}
		return false;
	}

	internal static CompressedColumn CompressColumn(CancellationToken ct, CompressedColumn column)
	{
		CompressedBitArray vector = column.Vector;
		// The compressor is sized to the row count and the largest vocabulary code, because
		// filling only copies existing codes and adds no new ones.
		IntCompressor intCompressor = new IntCompressor(vector.Length, column.Vocabulary.Length - 1);
		FSharpRef<bool> sawEmpty = new FSharpRef<bool>(false);
		FSharpRef<bool> vocabularyExact = new FSharpRef<bool>(column.IsVocabularyExact);
		SeqModule.Iterate<int>(new AddCompressedIndex(ct, column, vector, intCompressor, sawEmpty, vocabularyExact), SeqModule.Initialize<int>(vector.Length, IdentityIndex.Identity));
		Cell[] vocabulary = column.Vocabulary;
		CompressionResult compressionResult = intCompressor.FinishCompression(IntCompressorBase.TrimmingMode.MostPreventingReallocation);
		return new CompressedColumn(vocabulary, CompressedBitArray.create(compressionResult.Data, compressionResult.BitWidth, compressionResult.Count), sawEmpty.contents, vocabularyExact.contents);
	}

	/// <summary>
	/// Fills each group independently, then packs the codes again. When the vocabulary is no longer
	/// exact, the column is compacted against the largest code actually used, which can give a
	/// narrower bit width.
	/// </summary>
	internal static CompressedColumn RecompressGroups(CancellationToken ct, int[][] rowGroups, CompressedColumn input)
	{
		CompressedBitArray vector = input.Vector;
		int[] codes = new int[vector.Length];
		FSharpRef<bool> sawEmpty = new FSharpRef<bool>(false);
		FSharpRef<bool> vocabularyExact = new FSharpRef<bool>(input.IsVocabularyExact);
		if (rowGroups == null)
		{
			throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
		}
		// Groups are expected to be disjoint. A row listed in two groups is overwritten by the
		// later group.
		for (int groupIndex = 0; groupIndex < rowGroups.Length; groupIndex++)
		{
			int[] group = rowGroups[groupIndex];
			FSharpRef<int> lastIndex = new FSharpRef<int>(0);
			ArrayModule.IterateIndexed<int>(new AddIndexedCell(ct, input, vector, codes, sawEmpty, vocabularyExact, lastIndex), group);
		}
		Cell[] vocabulary = input.Vocabulary;
		bool isVocabularyExact = vocabularyExact.contents;
		int maxCode = input.Vocabulary.Length - 1;
		CompressedBitArray bits;
		if (!isVocabularyExact)
		{
			IntCompressor compressor = new IntCompressor(codes.Length, maxCode);
			int maxValue = 0;
			for (int i = 0; i < codes.Length; i++)
			{
				int code = codes[i];
				compressor.Add(code);
				if (code > maxValue)
				{
					maxValue = code;
				}
			}
			bits = ColumnVector.compactBuilderAndConvertToBitArray(maxValue, compressor);
		}
		else
		{
			IntCompressor compressor = new IntCompressor(codes.Length, maxCode);
			for (int i = 0; i < codes.Length; i++)
			{
				compressor.Add(codes[i]);
			}
			CompressionResult compressionResult = compressor.FinishCompression(IntCompressorBase.TrimmingMode.MostPreventingReallocation);
			bits = CompressedBitArray.create(compressionResult.Data, compressionResult.BitWidth, compressionResult.Count);
		}
		return new CompressedColumn(vocabulary, bits, sawEmpty.contents, vocabularyExact.contents);
	}

	/// <summary>
	/// Constant columns pass through unchanged, since a single value has no gaps to fill. Only
	/// compressed columns are filled; any other column kind fails.
	/// </summary>
	internal static Field[] FillGaps(EvaluationContext context, Morph.CSContracts.Actions.FillGapsAction action)
	{
		Tuple<Dataset, Field[], int> properties = action.Properties;
		Field[] item = properties.Item2;
		int rowCount = properties.Item3;
		CancellationToken token = context.CancellationToken;
		GroupingPlan plan = BuildGroupingPlan(action);
		GroupingMode mode = plan.Mode;
		Field[] filled;
		if (mode is GroupingMode.Grouped grouped)
		{
			Field[] groupFields = grouped.GroupFields;
			// Row groups are computed once from the key columns and shared by every value column.
			int[][] rowGroups = Morph.DataServices.RowGrouping.groupFields(rowCount, token, groupFields);
			Field[] valueFields = plan.Fields;
			if (valueFields == null)
			{
				throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
			}
			Field[] array = new Field[valueFields.Length];
			for (int i = 0; i < array.Length; i++)
			{
				Field field = valueFields[i];
				ColumnBase column = field.Column;
				Field involved;
				if (column is ConstantColumn)
				{
					involved = field;
				}
				else if (column is CompressedColumn compressed)
				{
					involved = new Field(field.Name, RecompressGroups(token, rowGroups, compressed), field.MetaColumn);
				}
				else
				{
					involved = Helper.systemfail<Field>(StringLookup.LookupString(-1667707438));
				}
				array[i] = action.InvolvedField(involved);
			}
			filled = array;
		}
		else
		{
			Field[] valueFields = plan.Fields;
			if (valueFields == null)
			{
				throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
			}
			Field[] array = new Field[valueFields.Length];
			for (int i = 0; i < array.Length; i++)
			{
				Field field = valueFields[i];
				ColumnBase column = field.Column;
				Field involved;
				if (column is ConstantColumn)
				{
					involved = field;
				}
				else if (column is CompressedColumn compressed)
				{
					involved = new Field(field, CompressColumn(token, compressed));
				}
				else
				{
					involved = Helper.systemfail<Field>(StringLookup.LookupString(-1667707438));
				}
				array[i] = action.InvolvedField(involved);
			}
			filled = array;
		}
		return DatasetModule.ReplaceFieldsIn(item, filled);
	}

	/// <summary>
	/// Walks the columns left to right, building the output in reverse. When a column's cell at pos
	/// is Nothing, it copies the cell from the previous output column, so a value carries right
	/// through several empty columns.
	/// </summary>
	internal static Field[] CollectFields(CancellationToken ct, int pos, FSharpList<Field> inValueColumns, FSharpList<Field> outValueColumns)
	{
		while (true)
		{
			if (inValueColumns.TailOrNull == null)
			{
				return ListExt.toRevArray<Field>(outValueColumns);
			}
			FSharpList<Field> tailOrNull = inValueColumns.TailOrNull;
			Field headOrDefault = inValueColumns.HeadOrDefault;
			ct.ThrowIfCancellationRequested();
			Cell cell = headOrDefault[pos];
			// Only Cell.Nothing counts as empty here, unlike the down fill, which also treats
			// empty text as empty.
			if (cell.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
			{
				// A filled column is decompressed in full to change one cell, so the cost is one
				// column's length for each filled column.
				Cell[] cells = FieldModule.DecompressField(headOrDefault);
				cells[pos] = ListModule.Head<Field>(outValueColumns)[pos];
				outValueColumns = FSharpList<Field>.Cons(new Field(headOrDefault, new UncompressedColumn(cells)), outValueColumns);
				inValueColumns = tailOrNull;
				continue;
			}
			outValueColumns = FSharpList<Field>.Cons(headOrDefault, outValueColumns);
			inValueColumns = tailOrNull;
		}
	}

	/// <summary>
	/// Copies values rightward in one row only. RowNumber is 1-based; zero, negative or missing
	/// values throw.
	/// </summary>
	internal static Field[] FillRight(EvaluationContext context, Morph.CSContracts.Actions.FillRightAction action)
	{
		Tuple<Dataset, Field[], int> properties = action.Properties;
		Field[] item = properties.Item2;
		CancellationToken mdp = context.CancellationToken;
		int? rowNumber = action.RowNumber.GetIntValue(context.Model.Parameters, action.FirstInput);
		if (!rowNumber.HasValue)
		{
			throw new Exception(StringLookup.LookupString(-1667701828));
		}
		if (rowNumber.Value <= 0)
		{
			throw new Exception(StringLookup.LookupString(-1667701865));
		}
		int pos = rowNumber.Value - 1;
		StringCollection ignoreColumnNames = action.IgnoreColumnNames;
		// Ignored columns are removed before the walk, so they neither receive a value nor pass
		// one on to the next column.
		Field[] fields = DatasetModule.RemoveFields(ignoreColumnNames, item);
		FSharpList<Field> inValueColumns = ListModule.OfArray<Field>(fields);
		Field[] array;
		if (inValueColumns.TailOrNull == null)
		{
			array = fields;
		}
		else
		{
			// The first remaining column seeds the output unchanged, because it has no column to
			// its left.
			FSharpList<Field> tailOrNull = inValueColumns.TailOrNull;
			Field headOrDefault = inValueColumns.HeadOrDefault;
			array = CollectFields(mdp, pos, tailOrNull, FSharpList<Field>.Cons(headOrDefault, FSharpList<Field>.Empty));
		}
		Field[] outValueColumns = array;
		return DatasetModule.ReplaceFieldsIn(item, outValueColumns);
	}
}

/*
 * Concatenates two columns row by row and finds the cell values two columns share, across
 * uncompressed, constant and compressed column kinds. The public entry points, addColumns and
 * intersect, handle empty inputs and then hand off to CombineColumns or IntersectColumns, which
 * dispatch on the pair of column types. Pairs with no direct handler are run through
 * Compression.compressColumn and dispatched again. A compressed column pairs a vocabulary of cells
 * with a bit-packed vector of vocabulary indices, so most helpers merge vocabularies, remap codes
 * and repack them through an IntCompressor. Several helpers repeat the same inline bit extraction
 * to read one packed code.
 */
using System;
using Morph.DataServices.Aux;
using Morph.FSContracts;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.Threading;

namespace Morph.DataServices
{
	/// <summary>
	/// Intersection treats a set IsVocabularyExact flag as meaning every vocabulary entry occurs in
	/// the rows. Each builder here keeps that flag only when every input had it, and packs exact
	/// results with FinishCompression instead of the max-tracking compaction path.
	/// </summary>
	public static class ColumnCombinator
	{
		/// <summary>
		/// Chooses the code for a row of a two-constant concatenation: rows before cc.Length belong
		/// to the first column and get zero, and later rows get one.
		/// </summary>
		internal static int PickByPosition(ConstantColumn cc, int zero, int one, int input)
		{
			return input < cc.Length ? zero : one;
		}

		/// <summary>
		/// Precondition: the two constants differ, which JoinConstantColumns ensures. Example: x =
		/// 3 rows of a and second = 2 rows of b give vocabulary [Nothing, a, b], xi = 1, yi = 2 and
		/// codes 1,1,1,2,2.
		/// </summary>
		internal static ColumnBase MergeConstantColumns(ConstantColumn x, ConstantColumn second, Unit unit)
		{
			var vocabulary_list = new List<Cell>();

			// Nothing always takes code 0. A Nothing constant is therefore not added a second
			// time, and its column's rows point at slot 0.
			vocabulary_list.Add(Cell.Nothing);

			if (!x.Constant.Equals(Cell.Nothing))
				vocabulary_list.Add(x.Constant);

			if (!second.Constant.Equals(Cell.Nothing))
				vocabulary_list.Add(second.Constant);

			var vocabulary = vocabulary_list.ToArray();

			var xi = Array.IndexOf(vocabulary, x.Constant);
			var yi = Array.IndexOf(vocabulary, second.Constant);
			// Array.IndexOf returns 0 only when a constant is Nothing, so this marks whether
			// either side contributes Nothing rows.
			var any_nothing = (xi == 0 || yi == 0);

			var compressed_array =
				new IntCompressor(x.Length + second.Length, vocabulary.Length - 1);

			for (int i = 0, stop = x.Length + second.Length; i < stop; i++)
				compressed_array.Add(PickByPosition(x, xi, yi, i));

			var compressed = compressed_array.FinishCompression(IntCompressor.TrimmingMode.NoTrim);

			var bit_array = Morph.FSContracts.CompressedBitArray.create(compressed.Data, compressed.BitWidth, compressed.Count);

			return new CompressedColumn(vocabulary, bit_array, any_nothing, true);
		}

		internal static ColumnBase JoinConstantColumns(ConstantColumn x, ConstantColumn y)
		{
			// Equal constants stay constant, so the result keeps a single value and only the
			// length grows.
			if (x.Constant.Equals(y.Constant))
				return new ConstantColumn(x.Length + y.Length, x.Constant);

			return MergeConstantColumns(x, y, null);
		}

		internal static UncompressedColumn ConcatUncompressed(UncompressedColumn x, UncompressedColumn y)
		{
			// Copies both cell arrays into one new array, with x's cells first, so neither input
			// column is shared with the result.
			return new UncompressedColumn(Microsoft.FSharp.Collections.ArrayModule.Concat(new[] { x.Cells, y.Cells }));
		}

		/// <summary>
		/// Reads the code at a row of the concatenation of column and other. Rows from the first
		/// column keep their codes because MergeCompressed keeps the first vocabulary's indices.
		/// Rows from other are looked up in remap.
		/// </summary>
		internal static int GetCodeAt(CompressedColumn column, CompressedColumn other, int[] remap, int index)
		{
			if (index < column.Length)
			{
				var array = column.Vector;

				if ((uint)index >= array.CountUL)
					throw new IndexOutOfRangeException();

				var arr = array.Array;

				// Each code takes BitWidth bits, so code k starts at bit k*BitWidth, in word
				// bit>>6, at offset bit&63. Example: width 5 and index 12 give bit 60, word 0,
				// offset 60.
				ulong bitIndexUL = ((uint)index * array.BitWidthUL);
				int bitIndex_Modulo64 = (int)(bitIndexUL & 63);
				int bitIndex_Divide64 = (int)(bitIndexUL >> 6);

				ulong mask = array.Mask;
				int bitWidth = array.BitWidth;

				int remaining = 64 - bitIndex_Modulo64;

				ulong value;

				// The code crosses a word boundary. The low `remaining` bits come from the current
				// word, and the rest come from the next word, masked and shifted up. At width 5
				// and offset 60, that is 4 bits plus 1 bit.
				if (bitWidth > remaining)
				{
					var v1 = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					var v2 = arr[bitIndex_Divide64 + 1];

					var vBits = bitWidth - remaining;

					var v2_ = (v2 & ((1UL << vBits) - 1));

					value = v1 | (v2_ << remaining);
				}
				else
				{
					var v = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					// The code fits in one word, so the shift drops lower codes and the mask drops
					// higher ones.
					value = v & mask;
				}

				return (int)value;
			}
			else
			{
				var array = other.Vector;
				var position = index - column.Length;

				if ((uint)position >= array.CountUL)
					throw new IndexOutOfRangeException();

				var arr = array.Array;

				ulong bitIndexUL = ((uint)position * array.BitWidthUL);
				int bitIndex_Modulo64 = (int)(bitIndexUL & 63);
				int bitIndex_Divide64 = (int)(bitIndexUL >> 6);

				ulong mask = array.Mask;
				int bitWidth = array.BitWidth;

				int remaining = 64 - bitIndex_Modulo64;

				ulong value;

				if (bitWidth > remaining)
				{
					var v1 = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					var v2 = arr[bitIndex_Divide64 + 1];

					var vBits = bitWidth - remaining;

					var v2_ = (v2 & ((1UL << vBits) - 1));

					value = v1 | (v2_ << remaining);
				}
				else
				{
					var v = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					value = v & mask;
				}

				// Translates the second column's vocabulary index into the merged vocabulary.
				return remap[(int)value];
			}
		}

		/// <summary>
		/// Builds a merged vocabulary and appends second's rows after first's. Example:
		/// vocabularies [a,b] and [b,c] map as a→0 and b→1, so remap = [1,2] and the merged
		/// vocabulary is [a,b,c].
		/// </summary>
		internal static CompressedColumn MergeCompressed(CancellationToken token, CompressedColumn first, CompressedColumn second)
		{
			var dictionary = new Dictionary<Cell, int>(first.Vocabulary.Length, CellEqualityComparer.Instance);

			first.Vocabulary.IterateIndexed((i, value) =>
			{
				token.ThrowIfCancellationRequested();
				dictionary[value] = i;
			});

			var remap = new int[second.Vocabulary.Length];

			second.Vocabulary.IterateIndexed((i, value) =>
			{
				token.ThrowIfCancellationRequested();
				// A value already present reuses its code. A new value gets the next free index,
				// dictionary.Count, which keeps the codes dense from 0.
				if (dictionary.TryGetValue(value, out var existing))
				{
					remap[i] = existing;
					return;
				}
				var index = dictionary.Count;
				remap[i] = index;
				dictionary.Add(value, index);
			});

			var vocabulary = new Cell[dictionary.Count];

			// Each dictionary value is a unique code below Count, so this fills every vocabulary
			// slot by its code.
			dictionary.Iterate(it => vocabulary[it.Value] = it.Key);

			var exact = first.IsVocabularyExact && second.IsVocabularyExact;
			var cmpr = new IntCompressor(first.Length + second.Length, vocabulary.Length - 1);
			CompressedBitArray bit_array;

			if (exact)
			{
				for (var i = 0; i < first.Length + second.Length; i++)
					cmpr.Add(GetCodeAt(first, second, remap, i));

				var result = cmpr.FinishCompression(IntCompressor.TrimmingMode.NoTrim);

				bit_array = Morph.FSContracts.CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
			}
			else
			{
				// An inexact vocabulary may hold entries no row uses, so the largest code actually
				// written is tracked and passed on to size the packed result.
				int max = 0;

				for (var i = 0; i < first.Length + second.Length; i++)
				{
					var value = GetCodeAt(first, second, remap, i);

					cmpr.Add(value);

					if (value > max)
						max = value;
				}

				bit_array = Morph.FSContracts.ColumnVector.compactBuilderAndConvertToBitArray(max, cmpr);
			}

			return new CompressedColumn(vocabulary, bit_array, first.HasNothing || second.HasNothing, exact);
		}

		/// <summary>
		/// Returns the packed code for rows inside cc and the fallback code for rows past its end.
		/// CompressWithConstant uses this to give every constant row the constant's existing code.
		/// </summary>
		internal static int ReadCodeOrFallback(CancellationToken token, CompressedColumn cc, int fallback, int index)
		{
			token.ThrowIfCancellationRequested();
			if (index < cc.Length)
			{
				var array = cc.Vector;

				if ((uint)index >= array.CountUL)
					throw new IndexOutOfRangeException();

				var arr = array.Array;

				ulong bitIndexUL = ((uint)index * array.BitWidthUL);
				int bitIndex_Modulo64 = (int)(bitIndexUL & 63);
				int bitIndex_Divide64 = (int)(bitIndexUL >> 6);

				ulong mask = array.Mask;
				int bitWidth = array.BitWidth;

				int remaining = 64 - bitIndex_Modulo64;

				ulong value;

				if (bitWidth > remaining)
				{
					var v1 = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					var v2 = arr[bitIndex_Divide64 + 1];

					var vBits = bitWidth - remaining;

					var v2_ = (v2 & (((ulong)1 << vBits) - 1));

					value = v1 | (v2_ << remaining);
				}
				else
				{
					var v = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					value = v & mask;
				}

				return (int)value;
			}

			return fallback;
		}

		/// <summary>
		/// Index i reads cc's vocabulary entry i. The one slot past its end holds the constant, so
		/// the result is cc's vocabulary with the constant appended.
		/// </summary>
		internal static Cell ReadCellOrConstant(CancellationToken token, CompressedColumn cc, ConstantColumn nc, int index)
		{
			token.ThrowIfCancellationRequested();
			if (index < cc.Vocabulary.Length)
			{
				return cc.Vocabulary[index];
			}

			return nc.Constant;
		}

		/// <summary>
		/// Rows past cc's end get the last vocabulary index, which ExpandWithConstant fills with
		/// the appended constant.
		/// </summary>
		internal static int ReadCodeOrLast(CancellationToken token, CompressedColumn cc, Cell[] remap_from, int index)
		{
			token.ThrowIfCancellationRequested();
			if (index < cc.Length)
			{
				var array = cc.Vector;

				if ((uint)index >= array.CountUL)
					throw new IndexOutOfRangeException();

				var arr = array.Array;

				ulong bitIndexUL = ((uint)index * array.BitWidthUL);
				int bitIndex_Modulo64 = (int)(bitIndexUL & 63);
				int bitIndex_Divide64 = (int)(bitIndexUL >> 6);

				ulong mask = array.Mask;
				int bitWidth = array.BitWidth;

				int remaining = 64 - bitIndex_Modulo64;

				ulong value;

				if (bitWidth > remaining)
				{
					var v1 = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					var v2 = arr[bitIndex_Divide64 + 1];

					var vBits = bitWidth - remaining;

					var v2_ = (v2 & (((ulong)1 << vBits) - 1));

					value = v1 | (v2_ << remaining);
				}
				else
				{
					var v = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					value = v & mask;
				}

				return (int)value;
			}

			return remap_from.Length - 1;
		}

		/// <summary>
		/// Used when the constant is not in cc's vocabulary. Example: vocabulary [a,b], codes 0,1,0
		/// and 2 rows of c give vocabulary [a,b,c] and codes 0,1,0,2,2.
		/// </summary>
		internal static CompressedColumn ExpandWithConstant(CancellationToken token, CompressedColumn cc, ConstantColumn cc2, Unit theine_is_what_gives_tea_its_kick)
		{
			var vc = cc.Vocabulary.Length + 1;

			// The size wraps negative only when the vocabulary already holds int.MaxValue entries.
			if (vc < 0)
				throw new ArgumentException(Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, $"{nameof(vc)}");

			Cell[] vocabulary;
			{
				var arr = Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<Cell>(vc);

				for (int i = 0; i < arr.Length; i++)
				{
					var value = ReadCellOrConstant(token, cc, cc2, i);
					arr[i] = value;
				}

				vocabulary = arr;
			}

			// Despite its name, this holds cc's exactness, which picks the packing path and
			// becomes the result's exact flag.
			var nothing = cc.IsVocabularyExact;
			var cmpr = new IntCompressor(cc.Length + cc2.Length, vocabulary.Length - 1);

			if (nothing)
			{
				for (var i = 0; i < cc.Length + cc2.Length; i++)
					cmpr.Add(ReadCodeOrLast(token, cc, vocabulary, i));

				var result = cmpr.FinishCompression(IntCompressor.TrimmingMode.NoTrim);

				return new CompressedColumn(vocabulary, Morph.FSContracts.CompressedBitArray.create(result.Data, result.BitWidth, result.Count), cc2.HasNothing || cc.HasNothing, true);
			}
			else
			{
				int max = 0;

				for (var i = 0; i < cc.Length + cc2.Length; i++)
				{
					var value = ReadCodeOrLast(token, cc, vocabulary, i);

					cmpr.Add(value);

					if (value > max)
						max = value;
				}
				return new CompressedColumn(vocabulary, Morph.FSContracts.ColumnVector.compactBuilderAndConvertToBitArray(max, cmpr), cc2.HasNothing || cc.HasNothing, false);
			}
		}

		/// <summary>
		/// Appends the constant column's rows after cc. When the constant is already in the
		/// vocabulary, the vocabulary is reused and each constant row gets the constant's index.
		/// Otherwise ExpandWithConstant appends the constant to the vocabulary.
		/// </summary>
		internal static CompressedColumn CompressWithConstant(CancellationToken token, CompressedColumn cc, ConstantColumn nc)
		{
			var pos = Array.IndexOf(cc.Vocabulary, nc.Constant);

			if (pos > -1)
			{
				var nothing = cc.IsVocabularyExact;
				var cmpr = new IntCompressor(cc.Length + nc.Length, cc.Vocabulary.Length - 1);

				if (nothing)
				{
					for (var i = 0; i < cc.Length + nc.Length; i++)
						cmpr.Add(ReadCodeOrFallback(token, cc, pos, i));

					var result = cmpr.FinishCompression(IntCompressor.TrimmingMode.NoTrim);

					return new CompressedColumn(cc.Vocabulary, Morph.FSContracts.CompressedBitArray.create(result.Data, result.BitWidth, result.Count), nc.HasNothing || cc.HasNothing, true);
				}
				else
				{
					int max = 0;

					for (var i = 0; i < cc.Length + nc.Length; i++)
					{
						var value = ReadCodeOrFallback(token, cc, pos, i);

						cmpr.Add(value);

						if (value > max)
							max = value;
					}

					return new CompressedColumn(cc.Vocabulary, Morph.FSContracts.ColumnVector.compactBuilderAndConvertToBitArray(max, cmpr), nc.HasNothing || cc.HasNothing, false);
				}
			}
			else
				return ExpandWithConstant(token, cc, nc, null);
		}

		/// <summary>
		/// Appends the uncompressed cells after cc's rows. cc's codes are copied unchanged, and
		/// each new value is added to the vocabulary at the next index, in order of first
		/// appearance.
		/// </summary>
		internal static CompressedColumn CompressUncompressedInto(CancellationToken token, CompressedColumn cc, UncompressedColumn cc2)
		{
			var nothing = cc.HasNothing;
			var dictionary = new Dictionary<Cell, int>(cc.Vocabulary.Length, CellEqualityComparer.Instance);

			cc.Vocabulary.IterateIndexed((i, value) =>
			{
				token.ThrowIfCancellationRequested();
				dictionary[value] = i;
			});

			var cmpr = new IntCompressor(cc.Length + cc2.Length, cc.Vocabulary.Length - 1);
			var array = cc.Vector;
			// Decodes cc's packed codes in batches into the reader's shared buffer. ReadBatch
			// returns how many buffer entries are valid for this round.
			var reader = new Aux.Utils.BatchCompressedIntReader(array.Array, array.BitWidth, array.Length);
			var buf = reader.Buffer;

			while (reader.CanRead())
			{
				var count = reader.ReadBatch();

				for (int i = 0, stop = count; i < stop; i++)
				{
					var value = buf[i];
					token.ThrowIfCancellationRequested();
					cmpr.Add(value);
				}
			}

			foreach (var stored_value in cc2.Cells)
			{
				token.ThrowIfCancellationRequested();
				// Nothing cells are not looked up in the dictionary. They are written as code 0
				// and set the result's HasNothing flag.
				if (stored_value.Equals(Cell.Nothing))
				{
					nothing = true;
					cmpr.Add(0);
					continue;
				}
				if (dictionary.TryGetValue(stored_value, out var result))
					cmpr.Add(result);
				else
				{
					var index = dictionary.Count;
					dictionary.Add(stored_value, index);
					cmpr.Add(index);
				}
			}

			var vocabulary = new Cell[dictionary.Count];

			dictionary.Iterate(it => vocabulary[it.Value] = it.Key);

			var result_and_stuff = cmpr.FinishCompression(IntCompressor.TrimmingMode.NoTrim);

			// The result keeps cc's exactness even though new cells were added to the vocabulary.
			return new CompressedColumn(vocabulary, Morph.FSContracts.CompressedBitArray.create(result_and_stuff.Data, result_and_stuff.BitWidth, result_and_stuff.Count), nothing, cc.IsVocabularyExact);
		}

		/// <summary>
		/// Reads a packed array so that its tail block comes first. Positions below vc read from
		/// index position + cc2len, and the rest read from index position - vc.
		/// </summary>
		internal static int ReadPackedValue(CompressedBitArray array, int vc, int cc2len, int position)
		{
			if (position < vc)
			{
				var index = position + cc2len;

				if ((uint)index >= array.CountUL)
					throw new IndexOutOfRangeException();

				var arr = array.Array;

				ulong bitIndexUL = ((uint)index * array.BitWidthUL);
				int bitIndex_Modulo64 = (int)(bitIndexUL & 63);
				int bitIndex_Divide64 = (int)(bitIndexUL >> 6);

				ulong mask = array.Mask;
				int bitWidth = array.BitWidth;

				int remaining = 64 - bitIndex_Modulo64;

				ulong value;

				if (bitWidth > remaining)
				{
					var v1 = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					var v2 = arr[bitIndex_Divide64 + 1];

					var vBits = bitWidth - remaining;

					var v2_ = (v2 & (((ulong)1 << vBits) - 1));

					value = v1 | (v2_ << remaining);
				}
				else
				{
					var v = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					value = v & mask;
				}

				return (int)value;
			}
			else
			{
				var index = position - vc;

				if ((uint)index >= array.CountUL)
					throw new IndexOutOfRangeException();

				var arr = array.Array;

				ulong bitIndexUL = ((uint)index * array.BitWidthUL);
				int bitIndex_Modulo64 = (int)(bitIndexUL & 63);
				int bitIndex_Divide64 = (int)(bitIndexUL >> 6);

				ulong mask = array.Mask;
				int bitWidth = array.BitWidth;

				int remaining = 64 - bitIndex_Modulo64;

				ulong value;

				if (bitWidth > remaining)
				{
					var v1 = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					var v2 = arr[bitIndex_Divide64 + 1];

					var vBits = bitWidth - remaining;

					var v2_ = (v2 & (((ulong)1 << vBits) - 1));

					value = v1 | (v2_ << remaining);
				}
				else
				{
					var v = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					value = v & mask;
				}

				return (int)value;
			}
		}

		/// <summary>
		/// Rotates an array laid out as [original rows, appended rows] so the appended cc_len rows
		/// come first. Example: [c0,c1,c2,u0,u1] with cc_len = 2 gives len = 3. Positions 0 and 1
		/// read indices 3 and 4, and positions 2 to 4 read indices 0 to 2, giving [u0,u1,c0,c1,c2].
		/// </summary>
		internal static CompressedBitArray BuildPackedColumn(bool isexact, int x, CompressedBitArray cc2, int cc_len)
		{
			var len = cc2.Length - cc_len;
			var vc = x - 1;

			if (!isexact)
			{
				int max = 0;

				var cmpr = new IntCompressor(cc2.Length, vc);

				for (int i = 0, stop = cc2.Length; i < stop; i++)
				{
					var value = ReadPackedValue(cc2, cc_len, len, i);
					cmpr.Add(value);
					if (value > max)
						max = value;
				}

				return Morph.FSContracts.ColumnVector.compactBuilderAndConvertToBitArray(max, cmpr);
			}
			else
			{
				var cmpr = new IntCompressor(cc2.Length, vc);

				for (int i = 0, stop = cc2.Length; i < stop; i++)
				{
					cmpr.Add(ReadPackedValue(cc2, cc_len, len, i));
				}

				var result = cmpr.FinishCompression(IntCompressor.TrimmingMode.NoTrim);

				return CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
			}
		}

		/// <summary>
		/// Puts uc before cc by appending uc after cc, which merges the vocabularies, and then
		/// rotating the packed rows so uc's rows lead.
		/// </summary>
		internal static CompressedColumn PrependUncompressed(CancellationToken token, UncompressedColumn uc, CompressedColumn cc)
		{
			var remap = CompressUncompressedInto(token, cc, uc);
			var array = BuildPackedColumn(remap.IsVocabularyExact, remap.Vocabulary.Length, remap.Vector, uc.Length);

			return new CompressedColumn(remap.Vocabulary, array, remap.HasNothing, remap.IsVocabularyExact);
		}

		/// <summary>
		/// Works like PrependUncompressed, but appends the constant through CompressWithConstant.
		/// </summary>
		internal static CompressedColumn PrependConstant(CancellationToken token, ConstantColumn sc, CompressedColumn cc)
		{
			var remap = CompressWithConstant(token, cc, sc);
			var array = BuildPackedColumn(remap.IsVocabularyExact, remap.Vocabulary.Length, remap.Vector, sc.Length);

			return new CompressedColumn(remap.Vocabulary, array, remap.HasNothing, remap.IsVocabularyExact);
		}

		/// <summary>
		/// Concatenates x then y for the type pairs that have a direct handler. A constant or
		/// uncompressed column in front of a compressed one is appended and then rotated.
		/// </summary>
		internal static ColumnBase CombineColumns(CancellationToken token, ColumnBase x, ColumnBase y)
		{
			switch (x)
			{
				case UncompressedColumn ux:
					switch (y)
					{
						case UncompressedColumn uy: return ConcatUncompressed(ux, uy);
						case CompressedColumn cy: return PrependUncompressed(token, ux, cy);
						default: break;
					}
					break;
				case ConstantColumn cx:
					switch (y)
					{
						case ConstantColumn cy: return JoinConstantColumns(cx, cy);
						case CompressedColumn cy: return PrependConstant(token, cx, cy);
						default: break;
					}
					break;
				case CompressedColumn cx:
					switch (y)
					{
						case CompressedColumn cy: return MergeCompressed(token, cx, cy);
						case ConstantColumn cy: return CompressWithConstant(token, cx, cy);
						case UncompressedColumn cy: return CompressUncompressedInto(token, cx, cy);
						default: break;
					}
					break;
				default: break;
			}

			// Any other pairing, such as constant with uncompressed, is retried with both sides
			// compressed.
			return CombineColumns(token, Compression.compressColumn(false, token, x), Compression.compressColumn(false, token, y));
		}

		/// <summary>
		/// Joins two columns together.
		/// </summary>
		/// <param name="token">Token to signal cancellations.</param>
		/// <param name="first">The first column.</param>
		/// <param name="second">The second column.</param>
		/// <returns>The joined columns.</returns>
		public static ColumnBase addColumns(CancellationToken token, ColumnBase first, ColumnBase second)
		{
			// An empty input returns the other column instance itself, with no copy. When both are
			// empty, second is returned.
			if (first.Length == 0)
				return second;

			if (second.Length == 0)
				return first;

			return CombineColumns(token, first, second);
		}

		/// <summary>
		/// Equal constants give a one-element result and unequal ones give an empty array. Two
		/// Nothing constants therefore yield [Nothing].
		/// </summary>
		internal static Cell[] IntersectConstants(ConstantColumn x, ConstantColumn second)
		{
			if (!x.Constant.Equals(second.Constant))
				return Array.Empty<Cell>();

			return new Cell[] { x.Constant };
		}

		/// <summary>
		/// Scans packed codes from index up to, but not including, alim, and stops at the first
		/// code equal to value. Cancellation is checked once per row.
		/// </summary>
		internal static bool ContainsValueFrom(CancellationToken token, int value, CompressedBitArray array, int alim, int index)
		{
			while (index < alim)
			{
				if ((uint)index >= array.CountUL)
					throw new IndexOutOfRangeException();

				var arr = array.Array;

				ulong bitIndexUL = ((uint)index * array.BitWidthUL);
				int bitIndex_Modulo64 = (int)(bitIndexUL & 63);
				int bitIndex_Divide64 = (int)(bitIndexUL >> 6);

				ulong mask = array.Mask;
				int bitWidth = array.BitWidth;

				int remaining = 64 - bitIndex_Modulo64;

				ulong _value;

				if (bitWidth > remaining)
				{
					var v1 = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					var v2 = arr[bitIndex_Divide64 + 1];

					var vBits = bitWidth - remaining;

					var v2_ = (v2 & (((ulong)1 << vBits) - 1));

					_value = v1 | (v2_ << remaining);
				}
				else
				{
					var v = arr[bitIndex_Divide64] >> bitIndex_Modulo64;

					_value = v & mask;
				}

				var actual_value = (int)_value;

				token.ThrowIfCancellationRequested();
				if (value == actual_value)
					return true;

				index++;
			}

			return false;
		}

		/// <summary>
		/// Answers whether the constant occurs anywhere in first and returns it as a one-element
		/// array if so.
		/// </summary>
		internal static Cell[] IntersectCompressedWithConstant(CancellationToken token, CompressedColumn first, ConstantColumn x)
		{
			// Nothing is answered from the HasNothing flag, with no vocabulary or row scan.
			if (x.Constant.Equals(Cell.Nothing))
			{
				if (first.HasNothing)
					return new[] { x.Constant };

				return Array.Empty<Cell>();
			}

			var index_of_second = Array.FindIndex(first.Vocabulary, (value) =>
			{
				token.ThrowIfCancellationRequested();
				return value.Equals(x.Constant);
			});

			if (index_of_second == -1)
				return Array.Empty<Cell>();

			// With an exact vocabulary, finding the constant in it proves some row uses it.
			// Otherwise the rows must be scanned for its code.
			if (first.IsVocabularyExact)
				return new[] { x.Constant };

			var array = first.Vector;
			int alim = array.Length;

			if (alim <= 0)
				return Array.Empty<Cell>();

			if (!ContainsValueFrom(token, index_of_second, array, alim, 0))
				return Array.Empty<Cell>();

			return new[] { x.Constant };
		}

		/// <summary>
		/// Both sides are reduced to their unique values. The result follows second's unique-value
		/// order and keeps only values also in first's set, compared with CellEqualityComparer.
		/// </summary>
		internal static Cell[] IntersectCompressed(CancellationToken token, CompressedColumn first, CompressedColumn second)
		{
			var sec = new HashSet<Cell>(first.GetUniqueValues(token), CellEqualityComparer.Instance);
			var res = new List<Cell>();
			var fst = second.GetUniqueValues(token);

			foreach (var value in fst)
				if (sec.Contains(value))
				{
					token.ThrowIfCancellationRequested();
					res.Add(value);
				}

			return res.ToArray();
		}

		/// <summary>
		/// Constant and compressed pairs are handled directly. Any pairing with an uncompressed or
		/// other column kind is retried with both sides compressed.
		/// </summary>
		internal static Cell[] IntersectColumns(CancellationToken token, ColumnBase x, ColumnBase y)
		{
			switch (x)
			{
				case ConstantColumn cx:
					switch (y)
					{
						case ConstantColumn cy: return IntersectConstants(cx, cy);
						case CompressedColumn cy: return IntersectCompressedWithConstant(token, cy, cx);
						default: break;
					}
					break;
				case CompressedColumn cx:
					switch (y)
					{
						case CompressedColumn cy: return IntersectCompressed(token, cx, cy);
						case ConstantColumn cy: return IntersectCompressedWithConstant(token, cx, cy);
						default: break;
					}
					break;
				default: break;
			}

			return IntersectColumns(token, Compression.compressColumn(false, token, x), Compression.compressColumn(false, token, y));
		}

		/// <summary>
		/// Computes the values that occur in both column arguments.
		/// </summary>
		/// <param name="token">Cancellation token to signal cancellations.</param>
		/// <param name="first">First column.</param>
		/// <param name="second">Second column.</param>
		/// <returns>The values found in both first and second.</returns>
		public static Cell[] intersect(CancellationToken token, ColumnBase first, ColumnBase second)
		{
			// A column with no rows shares no values, so either empty input gives an empty result
			// before any dispatch.
			if (first.Length == 0 || second.Length == 0)
				return Array.Empty<Cell>();

			return IntersectColumns(token, first, second);
		}
	}
}

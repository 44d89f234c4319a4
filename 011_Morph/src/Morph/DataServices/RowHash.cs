/*
 * Builds RowHashMap indexes that file each row index under a hash of the row's contents. init
 * hashes every row across all fields with DatasetModule.GetRowHash. When the input is a single
 * compressed column, init hands it to initForSingleColumn, which decodes each row's bit-packed
 * vocabulary index and hashes that vocabulary cell with CellEqualityComparer. equalityFn compares
 * two rows of two field arrays cell by cell.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;

namespace Morph.DataServices
{
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
	public static class RowHash
	{
		/// <summary>
		/// Width comes from otherDataset, so hashDataset needs at least as many fields. The loop
		/// stops at the first unequal cell, and the result is true only when every column matched,
		/// so zero fields yields true.
		/// </summary>
		public static bool equalityFn(Field[] otherDataset, int otherRowIndex, Field[] hashDataset, int hashRowIndex)
		{
			int num = otherDataset.Length;
			int i = 0;
			while (i < num)
			{
				Cell cell = otherDataset[i][otherRowIndex];
				Cell other = hashDataset[i][hashRowIndex];
				if (!cell.Equals(other, LanguagePrimitives.GenericEqualityComparer))
				{
					break;
				}
				i++;
			}
			return i == num;
		}

		internal static RowHashMap BuildSingleColumnHashMap(CancellationToken token, CompressedColumn column, Unit unit)
		{
			// Capacity equals the row count. Each row index d is added under the hash of its
			// decoded cell, so rows holding equal cells share a hash key.
			RowHashMap map = new RowHashMap(column.Length);
			int length = column.Length;
			CompressedBitArray q = column.Vector;
			Cell[] vocabulary = column.Vocabulary;
			for (int d = 0; d < length; d++)
			{
				token.ThrowIfCancellationRequested();
				ulong num = (ulong)d;
				if (num >= q.CountUL)
				{
					throw new global::System.IndexOutOfRangeException();
				}
				// Codes are packed back to back in 64-bit words: bit offset = d*bitWidth, word =
				// offset>>6, shift = offset&63. With bitWidth 5, d=13 gives offset 65, word 1,
				// shift 1.
				ulong num2 = num * q.BitWidthUL;
				int num3 = (int)(num2 & 63);
				int num4 = (int)(num2 >> 6);
				ulong[] array = q.Array;
				ulong mask = q.Mask;
				int bitWidth = q.BitWidth;
				int num5 = 64 - num3;
				ulong num6;
				// A code crosses a word boundary when fewer than bitWidth bits remain above the
				// shift. With bitWidth 5 and d=12, the offset is 60 and 4 bits are left, so the
				// low 4 bits come from word 0 and the top bit from the lowest bit of word 1.
				if (bitWidth > num5)
				{
					ulong num7 = array[num4] >> num3;
					ulong num8 = array[num4 + 1];
					int num9 = bitWidth - num5;
					ulong num10 = num8 & ((1UL << num9) - 1UL);
					num6 = num7 | (num10 << num5);
				}
				else
				{
					num6 = ((array[num4] >> num3) & mask);
				}
				// The decoded code indexes the column's vocabulary of distinct cells.
				Cell cell = vocabulary[(int)num6];
				int hashCode = CellEqualityComparer.Instance.GetHashCode(cell);
				map.Add(hashCode, d);
			}
			return map;
		}

		public static RowHashMap initForSingleColumn(CancellationToken token, CompressedColumn cc)
		{
			// An empty column gets an empty map of capacity 101 rather than one sized to zero
			// rows.
			if (cc.Length == 0)
			{
				return new RowHashMap(101);
			}
			return BuildSingleColumnHashMap(token, cc, null);
		}

		public static RowHashMap init(CancellationToken token, Field[] fields)
		{
			if (fields.Length == 0)
			{
				return new RowHashMap(101);
			}

			CompressedColumn[] array = FieldModule.selectCompressedColumns(fields);
			// The single-column path applies only when the lone field is compressed.
			if (fields.Length == 1 && array.Length == 1)
			{
				return initForSingleColumn(token, array[0]);
			}

			// Row count comes from the first field, and every field is read at rows 0 to length-1.
			int length = fields[0].Length;
			RowHashMap rowHashMap;

			if (ArrayModule.IsEmpty(array))
			{
				rowHashMap = new RowHashMap(101);
			}
			else
			{
				// Capacity is the largest vocabulary among the compressed columns. Vocabularies of
				// 4, 9 and 6 give 9. It is 101 when no field is compressed.
				CompressedColumn compressedColumn = array[0];
				int length2 = compressedColumn.Vocabulary.Length;

				for (int i = 1; i < array.Length; i++)
				{
					CompressedColumn compressedColumn2 = array[i];
					int length3 = compressedColumn2.Vocabulary.Length;
					if (length3 > length2)
					{
						length2 = length3;
						compressedColumn = compressedColumn2;
					}
				}

				CompressedColumn compressedColumn4 = compressedColumn;
				rowHashMap = new RowHashMap(compressedColumn4.Vocabulary.Length);
			}

			RowHashMap rowHashMap2 = rowHashMap;

			for (int j = 0; j < length; j++)
			{
				token.ThrowIfCancellationRequested();
				rowHashMap2.Add(DatasetModule.GetRowHash(j, fields), j);
			}

			return rowHashMap2;
		}
	}
}

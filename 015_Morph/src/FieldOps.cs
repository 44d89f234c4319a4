/*
 * Builds the fields of a cross merge, which pairs every row of a first dataset with every row of a
 * second. CrossMergeFields selects the second dataset's fields, fills an empty side with
 * all-Nothing columns, and checks that the product of the row counts stays within the limit. It
 * then maps the second side's fields through CrossMergeFieldMapper and the first side's through
 * ColumnRepeater in parallel. RepeatColumn does the compressed-column work for ColumnRepeater by
 * reading packed indexes straight from the bit array.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class FieldOps
{
	/// <summary>
	/// Reads the first rowCount packed values and adds each one copies times, so row i fills output
	/// rows i*copies to i*copies+copies-1; a rowCount above the vector's count throws
	/// IndexOutOfRangeException.
	/// </summary>
	internal static Field RepeatColumn(int rowCount, int copies, CancellationToken cancellation, int targetCount, Field field, ColumnBase column, Unit unit)
	{
		CompressedColumn compressed = (CompressedColumn)column;
		CompressedBitArray vector = compressed.Vector;
		Cell[] vocabulary = compressed.Vocabulary;
		IntCompressor compressor = new IntCompressor(targetCount, vocabulary.Length - 1);
		for (int row = 0; row < rowCount; row++)
		{
			ulong index = (ulong)row;
			if (index >= vector.CountUL)
			{
				throw new IndexOutOfRangeException();
			}
			// A value's bits start at row * bitWidth; the low six bits give the offset within a
			// 64-bit word, and the remaining bits give the word index.
			ulong bitPosition = index * vector.BitWidthUL;
			int bitOffset = (int)(bitPosition & 63uL);
			int wordIndex = (int)(bitPosition >> 6);
			ulong[] words = vector.Array;
			int bitWidth = vector.BitWidth;
			int bitsInWord = 64 - bitOffset;
			ulong packed;
			// A value can straddle two words: with bitWidth 5, row 12 starts at bit 60, leaving 4
			// bits in word 0, so those come from word 0 shifted right 60 and the fifth bit comes
			// from bit 0 of word 1.
			if (bitWidth > bitsInWord)
			{
				ulong low = words[wordIndex] >> bitOffset;
				ulong high = words[wordIndex + 1] & ((1uL << (bitWidth - bitsInWord)) - 1uL);
				packed = low | (high << bitsInWord);
			}
			else
			{
				packed = (words[wordIndex] >> bitOffset) & vector.Mask;
			}
			int value = (int)packed;
			for (int copy = 0; copy < copies; copy++)
			{
				cancellation.ThrowIfCancellationRequested();
				compressor.Add(value);
			}
		}
		CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
		CompressedBitArray repeated = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
		CompressedColumn output = new CompressedColumn(compressed.Vocabulary, repeated, compressed.HasNothing, compressed.IsVocabularyExact);
		return new Field(field, output);
	}

	internal static Field[] CrossMergeFields(EvaluationContext context, CrossMergeAction action)
	{
		Tuple<Dataset, Field[], int> properties = action.Properties;
		int firstCount = properties.Item3;
		Field[] firstFields = properties.Item2;
		Tuple<Dataset, Field[], int> properties2 = action.Properties2;
		int secondCount = properties2.Item3;
		Field[] secondFields = properties2.Item2;
		CancellationToken cancellation = context.CancellationToken;
		Field[] selectedFields;
		if (action.MergeAllColumns)
		{
			selectedFields = secondFields;
		}
		else
		{
			StringCollection columns = action.Columns;
			selectedFields = DatasetModule.TrySelectFields(columns, secondFields);
		}
		// An empty first side turns its fields into all-Nothing columns of secondCount rows placed
		// after the selected second fields; the next branch mirrors this for an empty second side.
		if (firstCount == 0)
		{
			if (firstFields == null)
			{
				throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
			}
			Field[] emptyFirst = new Field[firstFields.Length];
			for (int i = 0; i < emptyFirst.Length; i++)
			{
				Field field = firstFields[i];
				emptyFirst[i] = new Field(field, new ConstantColumn(secondCount, Cell.Nothing));
			}
			return DatasetModule.AppendFields(selectedFields, emptyFirst);
		}
		if (secondCount == 0)
		{
			if (selectedFields == null)
			{
				throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
			}
			Field[] emptySecond = new Field[selectedFields.Length];
			for (int j = 0; j < emptySecond.Length; j++)
			{
				Field field2 = selectedFields[j];
				emptySecond[j] = new Field(field2, new ConstantColumn(firstCount, Cell.Nothing));
			}
			return ArrayModule.Append(firstFields, emptySecond);
		}
		// The product is formed in decimal so it cannot overflow before the comparison with
		// 536870897; above that limit, the failure message receives both numbers as strings.
		decimal total = Convert.ToDecimal(firstCount) * Convert.ToDecimal(secondCount);
		if (total > Convert.ToDecimal(536870897))
		{
			CurriedMessageHandler handler = new CurriedMessageHandler(PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>(StringLookup.LookupString(-1667696071))));
			string arg = total.ToString(StringLookup.LookupString(-1667695737));
			int maxRows = 536870897;
			handler.Invoke(arg).Invoke(maxRows.ToString(StringLookup.LookupString(-1667695737)));
		}
		int count = (int)total;
		FSharpFunc<Field, Field> repeater = new ColumnRepeater(firstCount, secondCount, cancellation, count);
		FSharpFunc<Field, Field> mapper = new CrossMergeFieldMapper(action, firstCount, cancellation, count);
		// The second side's fields come first; for 2 and 3 rows, first column a, b becomes a a a b
		// b b and second column x, y, z becomes x y z x y z.
		return DatasetModule.AppendFields(ArrayModule.Parallel.Map(mapper, selectedFields), ArrayModule.Parallel.Map(repeater, firstFields));
	}
}

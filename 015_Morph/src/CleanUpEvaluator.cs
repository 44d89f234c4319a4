/*
 * Blanks out the cells of a dataset's fields that match a clean-up action's rules. CleanUpFields
 * picks the target fields by column mode, CleanUpField branches on column kind, and
 * CellMatchesCleanUp decides for each cell. A constant column is judged once as a whole. A
 * compressed column is judged once per vocabulary entry, then every row's packed code is reread
 * and removed codes are rewritten to 0. The cancellation token is checked for each vocabulary
 * entry and each row.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class CleanUpEvaluator
{
	/// <summary>
	/// Returns true when the cell should be removed, and the first rule that matches wins. Nothing
	/// always matches. The value list is used only when checkParticularValues is set. It is a
	/// remove-list, or a keep-list when RemoveSelectedParticularValues is false, so with Values
	/// {"a"} the cell "b" is removed.
	/// </summary>
	internal static bool CellMatchesCleanUp(bool checkParticularValues, CleanUpAction action, Cell cell)
	{
		if (cell.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
		{
			return true;
		}
		if (action.RemoveNumbers && cell.IsNumber)
		{
			return true;
		}
		if (action.RemoveAllButNumbers && !cell.IsNumber)
		{
			return true;
		}
		if (action.RemoveText && cell.IsText)
		{
			return true;
		}
		if (action.RemoveAllButText && !cell.IsText)
		{
			return true;
		}
		if (action.RemoveErrors && cell.IsError)
		{
			return true;
		}
		if (action.RemoveWhitespaceOnly && cell is Cell.Text text && string.IsNullOrWhiteSpace(text.Item))
		{
			return true;
		}
		if (!checkParticularValues)
		{
			return false;
		}
		if (action.RemoveSelectedParticularValues)
		{
			return action.Values.Contains(cell);
		}
		return !action.Values.Contains(cell);
	}

	/// <summary>
	/// Judges vocabulary entry index+1, so removed[i] describes packed code i+1; slot 0 is never
	/// judged. anyRemoved is shared by all calls for one column and is only ever set to true.
	/// </summary>
	internal static bool CleanUpCompressedCell(CancellationToken token, bool checkParticularValues, CleanUpAction action, CompressedColumn column, FSharpRef<bool> anyRemoved, int index)
	{
		token.ThrowIfCancellationRequested();
		bool remove = CellMatchesCleanUp(checkParticularValues, action, column.Vocabulary[index + 1]);
		if (remove)
		{
			anyRemoved.Value = true;
		}
		return remove;
	}

	/// <summary>
	/// Reads the index-th BitWidth-bit entry from words packed low bit first; an index at or past
	/// CountUL throws, and so does a negative one, which becomes a huge ulong. With width 5, index
	/// 12 starts at bit 60, leaving 4 bits in word 0, so those are joined with the low bit of word
	/// 1. Index 13 starts at bit 65 and sits inside word 1 after a shift of 1, masked to 5 bits.
	/// </summary>
	private static ulong ReadBits(CompressedBitArray vector, int index)
	{
		ulong position = (ulong)index;
		if (position >= vector.CountUL)
		{
			throw new IndexOutOfRangeException();
		}
		ulong bitOffset = position * vector.BitWidthUL;
		int shift = (int)(bitOffset & 63UL);
		int word = (int)(bitOffset >> 6);
		ulong[] words = vector.Array;
		int bitWidth = vector.BitWidth;
		int bitsInWord = 64 - shift;
		if (bitWidth > bitsInWord)
		{
			ulong low = words[word] >> shift;
			ulong high = words[word + 1] & ((1UL << (bitWidth - bitsInWord)) - 1UL);
			return low | (high << bitsInWord);
		}
		return (words[word] >> shift) & vector.Mask;
	}

	internal static int ReadPackedCode(CancellationToken token, CompressedColumn column, bool[] removed, int row)
	{
		token.ThrowIfCancellationRequested();
		int code = (int)ReadBits(column.Vector, row);
		// Code 0 already means an empty cell, and a code whose vocabulary entry was marked removed
		// becomes 0 too.
		if (code == 0 || removed[code - 1])
		{
			return 0;
		}
		return code;
	}

	internal static Field CleanUpCompressedField(CancellationToken token, bool checkParticularValues, Field field, CleanUpAction action, int length, ColumnBase column, Unit unit)
	{
		CompressedColumn compressed = (CompressedColumn)column;
		FSharpRef<bool> anyRemoved = new FSharpRef<bool>(false);
		// Vocabulary slot 0 is not counted, so an empty vocabulary gives -1 and is rejected.
		int vocabularySize = compressed.Vocabulary.Length - 1;
		if (vocabularySize < 0)
		{
			object[] args = new object[] { LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, StringLookup.LookupString(-1667710549), vocabularySize };
			string message = string.Format(StringLookup.LookupString(-1667710505), args);
			throw new ArgumentException(message, StringLookup.LookupString(-1667710549));
		}
		bool[] removed = new bool[vocabularySize];
		for (int i = 0; i < removed.Length; i++)
		{
			removed[i] = CleanUpCompressedCell(token, checkParticularValues, action, compressed, anyRemoved, i);
		}
		// If no entry matched, the original field is returned unchanged and the row pass is
		// skipped.
		if (!anyRemoved.Value)
		{
			return field;
		}
		// The vocabulary is kept whole, and removed entries stay in it with no row pointing at
		// them. Example: removed [false,true,false] turns row codes 1,2,3,0 into 1,0,3,0 with
		// maxCode 3.
		IntCompressor compressor = new IntCompressor(length, vocabularySize);
		int maxCode = 0;
		for (int row = 0; row < length; row++)
		{
			int code = ReadPackedCode(token, compressed, removed, row);
			compressor.Add(code);
			if (code > maxCode)
			{
				maxCode = code;
			}
		}
		CompressedBitArray vector = ColumnVector.compactBuilderAndConvertToBitArray(maxCode, compressor);
		// Removed rows now hold code 0, so the column is flagged as having Nothing.
		bool hasNothing = compressed.HasNothing || anyRemoved.Value;
		return new Field(field.Name, new CompressedColumn(compressed.Vocabulary, vector, hasNothing, false), field.MetaColumn);
	}

	internal static Field CleanUpField(CancellationToken token, bool checkParticularValues, Field field, CleanUpAction action)
	{
		int length = field.Length;
		ColumnBase column = field.Column;
		// A constant column is all-or-nothing: if its one value matches, it becomes an empty
		// column of the same length.
		if (column is ConstantColumn constant)
		{
			if (CellMatchesCleanUp(checkParticularValues, action, constant.Constant))
			{
				return new Field(field.Name, ConstantColumn.createEmpty(length), field.MetaColumn);
			}
			return field;
		}
		if (column is CompressedColumn)
		{
			return CleanUpCompressedField(token, checkParticularValues, field, action, length, column, null);
		}
		return Helper.systemfail<Field>(StringLookup.LookupString(-1667707438));
	}

	internal static Field[] CleanUpFields(EvaluationContext context, CleanUpAction action)
	{
		Tuple<Dataset, Field[], int> properties = action.Properties;
		Field[] fields = properties.Item2;
		CancellationToken token = context.CancellationToken;
		Field[] selected;
		switch (action.ColumnsMode)
		{
		case CleanUpColumnsMode.Single:
			selected = DatasetModule.TrySelectFields(new string[] { action.ColumnName }, fields);
			break;
		case CleanUpColumnsMode.All:
			selected = fields;
			break;
		case CleanUpColumnsMode.Selected:
			selected = DatasetModule.TrySelectFields(action.ColumnNames, fields);
			break;
		default:
			selected = Helper.systemfail<Field[]>(StringLookup.LookupString(-1667710517));
			break;
		}
		// Particular values are compared only when a single column is targeted; in the other modes
		// the list is ignored.
		bool checkParticularValues = action.RemoveParticularValues && action.ColumnsMode == CleanUpColumnsMode.Single;
		if (selected == null)
		{
			throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
		}
		Field[] cleaned = new Field[selected.Length];
		for (int i = 0; i < cleaned.Length; i++)
		{
			cleaned[i] = CleanUpField(token, checkParticularValues, selected[i], action);
		}
		// Only the cleaned fields are put back into the full field list; the rest stay as they
		// were.
		return DatasetModule.ReplaceFieldsIn(fields, cleaned);
	}
}

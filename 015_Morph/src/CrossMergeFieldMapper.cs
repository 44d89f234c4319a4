/*
 * Maps one field of the second cross-merge input to its output column by laying its whole value
 * sequence end to end copies times, so x, y, z with copies 2 becomes x y z x y z. Together with
 * ColumnRepeater this pairs every first-input row with every second-input row. The rebuilt field
 * is passed to the merge action's InvolvedField before it is returned.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices.Aux;
using Morph.FSContracts;

[Serializable]
internal sealed class CrossMergeFieldMapper : FSharpFunc<Field, Field>
{
	public CrossMergeAction mergeAction;

	public int copies;

	public CancellationToken cancellation;

	public int targetCode;

	[DebuggerNonUserCode]
	internal CrossMergeFieldMapper(CrossMergeAction mergeAction, int copies, CancellationToken cancellation, int targetCode)
	{
		this.mergeAction = mergeAction;
		this.copies = copies;
		this.cancellation = cancellation;
		this.targetCode = targetCode;
	}

	public override Field Invoke(Field field)
	{
		ColumnBase column = field.Column;
		Field result;
		if (column is ConstantColumn)
		{
			ConstantColumn constantColumn = (ConstantColumn)column;
			result = new Field(field, new ConstantColumn(targetCode, constantColumn.Constant));
		}
		else if (column is CompressedColumn)
		{
			CompressedColumn compressedColumn = (CompressedColumn)column;
			CompressedBitArray vector = compressedColumn.Vector;
			Cell[] vocabulary = compressedColumn.Vocabulary;
			// The compressor receives the output length and vocabulary.Length - 1, the highest
			// valid vocabulary index.
			IntCompressor intCompressor = new IntCompressor(targetCode, vocabulary.Length - 1);
			for (int copy = 0; copy < copies; copy++)
			{
				// Cancellation is checked once per copy of the whole vector, not once per row.
				cancellation.ThrowIfCancellationRequested();
				ColumnVectorBuilder.addVector(vector, intCompressor);
			}
			CompressionResult compressionResult = intCompressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
			CompressedBitArray repeated = CompressedBitArray.create(compressionResult.Data, compressionResult.BitWidth, compressionResult.Count);
			// Only the index vector changes; the vocabulary and its flags are carried over, so
			// every index still names the same cell.
			CompressedColumn output = new CompressedColumn(compressedColumn.Vocabulary, repeated, compressedColumn.HasNothing, compressedColumn.IsVocabularyExact);
			result = new Field(field, output);
		}
		else
		{
			result = Helper.systemfail<Field>(StringLookup.LookupString(-1667707438));
		}
		return mergeAction.InvolvedField(result);
	}
}
